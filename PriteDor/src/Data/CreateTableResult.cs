/*
 * Two outcomes a table-creation call can report: created or migrated.
 */
namespace PriteDor.Data {
	
	public enum CreateTableResult {
		Created,
		
		Migrated
	}
}
