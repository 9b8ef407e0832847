using System.Collections.Generic;

namespace PeldaZo.InteractiveScript
{
	/// <summary>
	/// The values an interactive script asks for, one row of variables per item.
	/// </summary>
	public interface IScriptVariables
	{
		int RowCount { get; }
		IEnumerable<ScriptVar> Enumerate(int rowIndex);
		int GetRowID(int rowIndex);
		string GetPrompt(int rowIndex);
	}
}
