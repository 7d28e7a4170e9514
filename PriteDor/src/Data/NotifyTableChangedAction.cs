/*
 * Three kinds of table change: insert, update and delete.
 */
namespace PriteDor.Data {
	
	public enum  NotifyTableChangedAction {
		Insert,
		Update,
		Delete
	}
}
