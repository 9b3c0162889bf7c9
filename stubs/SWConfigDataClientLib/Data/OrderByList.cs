// Stand-in for the PBX configuration client library (not served here): the sort order handed to a
// query. The callers pass it empty, which keeps the order the service holds.
namespace SWConfigDataClientLib.Data
{
    public class OrderByList
    {
    }
}
