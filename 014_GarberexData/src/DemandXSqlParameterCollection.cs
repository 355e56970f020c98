/*
 * Extends the parameter collection so that a lookup of a missing name asks the Demand handler for
 * a value and stores any non-null answer as a new parameter.
 */
namespace Garberex.Data
{
	public class DemandXSqlParameterCollection : XSqlParameterCollection
	{
		public DemandXSqlParameterCollection()
			: base(4)
		{ }

		public DemandXSqlParameterCollection(int capacity)
			: base(capacity)
		{
		}

		public event Garberex.Data.DemandXSqlParameterEventHandler Demand;
		protected virtual ExecuteParameter OnDemand(string name)
		{
			if (Demand == null)
				return null;
			var v = Demand(this, name);
			if (v == null)
				return null;
			var ep = new ExecuteParameter(name, v);
			Add(ep);
			return ep;
		}
		public override ExecuteParameter this[string name]
		{
			get
			{
				// A second lookup of the same name finds the stored parameter and does not raise
				// Demand again.
				return base[name] ?? OnDemand(name);
			}
		}
	}
}
