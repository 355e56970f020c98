/*
 * Callback signature that returns an object for a name from a DemandXSqlParameterCollection.
 */
namespace Garberex.Data {
    public delegate object DemandXSqlParameterEventHandler (DemandXSqlParameterCollection collection,string name);
}
