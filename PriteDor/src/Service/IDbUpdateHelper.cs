/*
 * Platform hook returning the SQL statements needed after a version.
 */
using System.Collections.Generic;

namespace PriteDor.Service
{
    public interface IDbUpdateHelper
    {
        List<string> GetUpdateQueries(int version);
    }
}
