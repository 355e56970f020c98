/*
 * Extends the parameter collection so that a lookup which finds no entry raises Demand for a
 * value, and stores any non-null answer as a new bound parameter under the requested name.
 */
namespace Garberex.Data.XSql
{
    public delegate object DemandXSqlParameterEventHandler(DemandXSqlParameterCollection collection, string name);

    public class DemandXSqlParameterCollection : XSqlParameterCollection
    {
        public DemandXSqlParameterCollection() : base(4) { }
        public DemandXSqlParameterCollection(int capacity) : base(capacity) { }

        public event DemandXSqlParameterEventHandler Demand;

        protected virtual XSqlParameter OnDemand(string name)
        {
            if (Demand == null) return null;
            object value = Demand(this, name);
            if (value == null) return null;

            XSqlParameter p = new XSqlParameter(name, value);
            base.Add(p);
            return p;
        }

        public override XSqlParameter this[string name]
        {
            get
            {
                // A stored parameter is returned even if its Value is null. Only a missing entry
                // reaches OnDemand.
                return base[name] ?? OnDemand(name);
            }
        }
    }
}
