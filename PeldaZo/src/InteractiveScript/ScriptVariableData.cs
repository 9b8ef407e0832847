/*
 * Stores script variables in rows, each row with its own ID, prompt and ordered variables. The
 * first Add keeps a single variable and its row ID in plain properties without building a list.
 * The second Add moves that pair into row 0 of a list, and every query branches on whether that
 * list exists yet. Rows must be added in index order, and each row keeps the ID it was created
 * with.
 */
using System;
using System.Collections.Generic;

namespace PeldaZo.InteractiveScript
{
	public class ScriptVar
	{
		public ScriptVar(string name)
		{
			this.Name = name;
		}

		public ScriptVar(string name, string label)
			: this(name)
		{
			this.Label = label;
		}

		public string Name
		{
			get;
			private set;
		}

		public string Label
		{
			get;
			set;
		}

		public object Value
		{
			get;
			set;
		}

		/// <summary>
		/// Example: Name "port" with Value 80 gives "port:80".
		/// </summary>
		public override string ToString()
		{
			return this.Name + ":" + this.Value;
		}
	}

	public class ScriptVariables : IScriptVariables
	{
		/// <summary>
		/// Null until a second variable is added; until then FirstVariable, FirstRowID and
		/// FirstPrompt hold the single entry.
		/// </summary>
		List<VariablesList> variables;

		private int FirstRowID;

		public ScriptVariables()
		{
			FirstRowID = -1;
		}

		public void Clear()
		{
			variables = null;
			FirstVariable = null;
			FirstRowID = -1;
			FirstPrompt = null;
			Count = 0;
		}

		public int Count
		{
			get;
			private set;
		}

		/// <summary>
		/// Reports 1 while no list exists and the first variable is held, 0 when nothing has been
		/// added.
		/// </summary>
		public int RowCount
		{
			get
			{
				if (variables != null)
					return variables.Count;
				else
					return (FirstVariable != null) ? 1 : 0;
			}
		}

		/// <summary>
		/// Trace: Add(0,7,a) only stores a. Add(0,7,b) moves a into row 0 with ID 7 and appends b,
		/// giving Count 2. Add(1,9,c) opens row 1, and Add(1,8,d) then throws because the ID does
		/// not match. Skipping an index, such as Add(3,…) with two rows, fails at the indexer
		/// because only one row is appended per call.
		/// </summary>
		public void Add(int rowIndex, int rowId, ScriptVar variable)
		{
			if (variables == null)
			{
				if (FirstVariable == null)
				{
					FirstRowID = rowId;
					FirstVariable = variable;
					this.Count = 1;
					return;
				}
				else
				{
					if (variables == null)
						variables = new List<VariablesList>();
					else
						variables.Clear();
					// Row 0 of the new list inherits the prompt that was set before the list
					// existed.
					var row = new VariablesList(FirstRowID, 0);
					row.Prompt = this.FirstPrompt;
					row.Add(FirstVariable);
					variables.Add(row);
				}
			}

			if (variables.Count <= rowIndex)
				variables.Add(new VariablesList(rowId, rowIndex));

			VariablesList vlist = variables[rowIndex];

			if (vlist.ID != rowId)
				throw new ArgumentException("Invalid rowId (" + rowId + ") for row #" + rowIndex);

			vlist.Add(variable);
			this.Count++;
		}

		/// <summary>
		/// With no list, only the first prompt set is kept, whatever rowIndex is, and later calls
		/// are ignored.
		/// </summary>
		public void SetPrompt(int rowIndex, string prompt)
		{
			if (variables != null && rowIndex >= 0)
				variables[rowIndex].Prompt = prompt;
			else
				if (this.FirstPrompt == null)
					this.FirstPrompt = prompt;
		}

		public string GetPrompt(int rowIndex)
		{
			if (variables != null && rowIndex >= 0 && rowIndex < variables.Count)
				return variables[rowIndex].Prompt;
			else
				if (variables == null && rowIndex == 0)
				return this.FirstPrompt;
			
			return null;
		}

		public string FirstPrompt
		{
			get;
			private set;
		}

		public ScriptVar FirstVariable
		{
			get;
			private set;
		}

		public ScriptVar Get(int rowIndex, int variableIndex)
		{
			if (variables != null)
			{
				if (rowIndex >= 0 && variableIndex >= 0 && variables.Count > rowIndex)
				{
					VariablesList list = variables[rowIndex];
					if (list.Count > variableIndex)
						return list[variableIndex];
				}
			}
			else
				if (rowIndex == 0 && variableIndex == 0)
				return this.FirstVariable;
			
			return null;
		}

		/// <summary>
		/// With no list, or with an index out of range, this returns a one-item sequence holding
		/// FirstVariable, which yields null when nothing was added.
		/// </summary>
		public IEnumerable<ScriptVar> Enumerate(int rowIndex)
		{
			if (variables != null)
			{
				if (rowIndex >= 0 && variables.Count > rowIndex)
				{
					return variables[rowIndex];
				}
			}
			return EnumerateInternal();

		}

		private IEnumerable<ScriptVar> EnumerateInternal()
		{
			yield return this.FirstVariable;
		}

		public int GetRowID(int rowIndex)
		{
			if (variables != null)
			{
				if (rowIndex >= 0 && variables.Count > rowIndex)
				{
					return variables[rowIndex].ID;
				}
			}
			else
				if (rowIndex == 0)
				return this.FirstRowID;
			// -1 marks an unknown row, the same value that FirstRowID holds before any Add.
			return -1;

		}
	}

	class VariablesList : IEnumerable<ScriptVar>
	{
		List<ScriptVar> variables;

		public int ID
		{
			get;
			private set;
		}

		public int Index
		{
			get;
			private set;
		}

		public string Prompt
		{
			get;
			set;
		}

		public VariablesList(int id, int index)
		{
			ID = id;
			Index = index;
			variables = new List<ScriptVar>();
		}

		public int Count
		{
			get
			{
				return variables.Count;
			}
		}

		public void Add(ScriptVar scriptVar)
		{
			variables.Add(scriptVar);
		}

		/// <summary>
		/// Out-of-range indexes return null instead of throwing.
		/// </summary>
		public ScriptVar this[int index]
		{
			get
			{
				if (index >= 0 && variables.Count > index)
					return variables[index];
				return null;
			}
		}

		public IEnumerator<ScriptVar> GetEnumerator()
		{
			return variables.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return variables.GetEnumerator();
		}
	}
}
