/*
 * Holds named ExecuteParameter values keyed case-insensitively, used both as command input and as
 * working state while XSql nodes compile. Lookups through the indexer and CreateBindItem pass
 * through an optional NameConverter, which foreach nodes attach to map loop names to per-item
 * names. Add, Remove and Contains use raw names. AddArray stores a whole sequence plus one
 * suffixed entry per item. A stack of argument arrays is kept for expression evaluation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Garberex.Data
{

	public class XSqlParameterCollection : ICollection<ExecuteParameter>
	{
		readonly Dictionary<string, ExecuteParameter> Inner;
		public XSqlParameterCollection()
			: this(4)
		{
		}
		readonly Object ExpressionParrametersSyncObject = new Object();
		public XSqlParameterCollection(int capacity)
		{
			// Keys ignore case under the current culture, so "Id" and "id" refer to the same
			// parameter.
			Inner = new Dictionary<string, ExecuteParameter>(capacity, StringComparer.CurrentCultureIgnoreCase);
		}
		Func<string,string> _nameConverter;
		/// <summary>
		/// Handlers are combined and removed with a CompareExchange retry loop, so concurrent
		/// changes do not drop one another.
		/// </summary>
		internal event Func<string,string> NameConverter
		{
			add
			{
				Func<string,string> x = _nameConverter, y;
				do
				{
					y = x;
					Func<string,string> q = (Func<string,string>) Delegate.Combine(y, value);
					x = System.Threading.Interlocked.CompareExchange(ref _nameConverter, q, y);
				}
				while (x != y);
			}
			remove
			{
				Func<string,string> x = _nameConverter, y;
				do
				{
					y = x;
					Func<string,string> q = (Func<string,string>) Delegate.Remove(y, value);
					x = System.Threading.Interlocked.CompareExchange(ref _nameConverter, q, y);
				}
				while (x != y);
			}
		}
		string GetName(string name)
		{
			if (_nameConverter != null)
			{
				name = _nameConverter(name);
				// A converter that returns null or empty raises ArgumentNullException instead of
				// looking up a blank key.
				if (String.IsNullOrEmpty(name)) throw new ArgumentNullException("NameConvert");
			}
			return name;
		}
		public virtual ExecuteParameter this[string name]
		{
			get
			{
				ExecuteParameter ep;
				if (Inner.TryGetValue(GetName(name), out ep))
					return ep;
				return null;
			}
		}
		public object GetValue(string name)
		{
			var param = this[name];
			if (param != null)
				return param.Value;
			return null;
		}
		/// <summary>
		/// True only while some converter is attached, i.e. during a foreach expansion.
		/// </summary>
		internal bool IsDynamicBind { get { return _nameConverter != null; } }
		internal Garberex.Data.XSql.XSqlBindItem CreateBindItem(string expression)
		{
			var xbi = new XSql.XSqlBindItem(expression);
			if( _nameConverter != null) xbi.Name = _nameConverter(xbi.Name);
			return xbi;
		}

		public XSqlParameterCollection AddArray(string name, params string[] values)
		{
			return AddArray(name, (IEnumerable)values);
		}
		public XSqlParameterCollection AddArray(string name, params int[] values)
		{
			return AddArray(name, (IEnumerable)values);
		}
		public XSqlParameterCollection AddArray(string name, params double[] values)
		{
			return AddArray(name, (IEnumerable)values);
		}
		public XSqlParameterCollection AddArray(string name, params decimal[] values)
		{
			return AddArray(name, (IEnumerable)values);
		}
		public XSqlParameterCollection AddArray(string name, params object[] values)
		{
			return AddArray(name, (IEnumerable)values);
		}
		public XSqlParameterCollection AddArray<T>(string name, params T[] values)
		{
			return AddArray(name, (IEnumerable)values);
		}
		/// <summary>
		/// For name "ids" and values {5, 7}, "ids" holds the whole sequence, "ids_0" holds 5 and
		/// "ids_1" holds 7, matching the names foreach compiles against.
		/// </summary>
		public XSqlParameterCollection AddArray(string name, IEnumerable values)
		{
			int p = 0;
			var ep = new ExecuteParameter(name, values);
			Add(ep);
			foreach (var v in values)
			{
				ep = new ExecuteParameter(name + "_" + (p++), v);
				Add(ep);
			}
			return this;
		}


		public XSqlParameterCollection Add(string name, object value)
		{
			Add(new ExecuteParameter(name, value));
			return this;
		}
		public void Add(ExecuteParameter item)
		{
			if (item == null)
				return;
			if( String.IsNullOrEmpty(item.Name) )
				throw new ArgumentNullException("item.Name");
			// Assigning through the indexer replaces an existing entry with the same name, so
			// adding a duplicate overwrites it without error.
			Inner[item.Name] = item;
		}

		public bool Remove(ExecuteParameter item)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			// Removal goes by name, so a different instance with the same name removes the stored
			// one.
			return Inner.Remove(item.Name);
		}
		public bool Remove(string name)
		{
			return Inner.Remove(name);
		}

		public void Clear()
		{
			Inner.Clear();
		}
		public bool Contains(string name)
		{
			return Inner.ContainsKey(name);
		}
		public bool Contains(ExecuteParameter item)
		{
			if(item == null)
				throw new ArgumentNullException("item");
			return Inner.ContainsKey(item.Name);
		}
		public int Count
		{
			get { return Inner.Count; }
		}

		void ICollection<ExecuteParameter>.CopyTo(ExecuteParameter[] array, int arrayIndex)
		{
			Inner.Values.CopyTo(array, arrayIndex);
		}

		bool ICollection<ExecuteParameter>.IsReadOnly
		{
			get { return false; }
		}


		IEnumerator<ExecuteParameter> IEnumerable<ExecuteParameter>.GetEnumerator()
		{
			return (IEnumerator<ExecuteParameter>)Inner.Values.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return (IEnumerator)Inner.Values.GetEnumerator();
		}

		#region 表达式参数

		Stack<object[]> _expressionParrameters;

		/// <summary>
		/// Calls must pair with PopExpressionParrameters in last-in, first-out order.
		/// </summary>
		internal void PushExpressionParrameters(object[] parameters)
		{
			if (_expressionParrameters == null)
			{
				lock (ExpressionParrametersSyncObject)
				{
					_expressionParrameters = new Stack<object[]>();
				}
			}
			_expressionParrameters.Push(parameters);
		}
		internal object[] PopExpressionParrameters()
		{
			// Popping before anything was ever pushed throws; popping an emptied stack returns
			// null.
			if (_expressionParrameters == null)
				throw new ArgumentException("未定义的表达式参数！", "expression");
			if (_expressionParrameters.Count == 0)
				return null;
			return _expressionParrameters.Pop();
		}
		#endregion


		public override string ToString()
		{
			var sb = new StringBuilder();
			foreach (var ep in Inner.Values)
			{
				// Produces one line per parameter, in dictionary order.
				sb.AppendLine(ep.ToString());
			}
			return sb.ToString();
		}
	}
}
