/*
 * Keeps variables in two dictionaries, one keyed by name and one by ID, so a variable can be
 * looked up either way. Add and Clear update both indexes together, while Count and enumeration
 * read only the name index.
 */
using System;
using System.Collections.Generic;

namespace Calsatra.NetCDF.CF
{
	public class VariableCollection : ICollection<Variable>
	{
		public bool Contains(string name)
		{
			return variablesByName.ContainsKey(name);
		}

		/// <summary>
		/// Throws KeyNotFoundException for an unknown name, so check Contains first.
		/// </summary>
		public Variable this[string name]
		{
            get { return variablesByName[name]; }
		}
		
		/// <summary>
		/// A missing ID surfaces as a plain Exception carrying the ID rather than a
		/// KeyNotFoundException.
		/// </summary>
		public Variable GetByID(int id)
		{
			try
			{
                return this.variablesById[id];
            }
			catch (Exception)
			{
				throw new Exception("Variable with id " + id + " not found.");
			}
		}
		
        public bool TryGetByID(int id, out Variable variable)
		{
            return this.variablesById.TryGetValue(id, out variable);
		}

		public void Add(Variable item)
		{
            // Dictionary.Add throws on a duplicate name or ID, so each must be unique.
            variablesByName.Add(item.Name, item);
            variablesById.Add(item.ID, item);
		}

		public void Clear()
		{
            variablesByName.Clear();
            variablesById.Clear();
		}

		public bool Contains(Variable item)
		{
			throw new NotSupportedException();
		}

		public void CopyTo(Variable[] array, int arrayIndex)
		{
			throw new NotSupportedException();
		}

		public int Count
		{
            get { return this.variablesByName.Count; }
		}

		public bool IsReadOnly
		{
			get { throw new NotSupportedException(); }
		}

		public bool Remove(Variable item)
		{
			throw new NotSupportedException();
		}

		public IEnumerator<Variable> GetEnumerator()
		{
			return (IEnumerator<Variable>)this.variablesByName.Values.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return (System.Collections.IEnumerator)this.variablesByName.Values.GetEnumerator();
		}

        /// <summary>
        /// Both maps hold the same variables and must be changed together.
        /// </summary>
        private Dictionary<string, Variable> variablesByName = new Dictionary<string, Variable>();
        private Dictionary<int, Variable> variablesById = new Dictionary<int, Variable>();
    }
}
