/*
 * Fills a ScriptVariables with two rows, each holding a text, a number and a true/false variable
 * with a start value and a prompt. It then shows MultiVariableInputDialog over them. If the dialog
 * closes with OK, each row's prompt, row ID and entered values are printed; otherwise the program
 * exits with 1.
 */
using System;
using System.Windows.Forms;
using PeldaZo.InteractiveScript;

namespace PeldaZo.Examples
{
    /// <summary>
    /// Asks for the values an interactive script needs with the script-variables dialog, then
    /// prints what was entered.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// WinForms dialogs need a single-threaded apartment on the calling thread.
        /// </summary>
        [STAThread]
        static int Main()
        {
            Application.EnableVisualStyles();

            ScriptVariables variables = new ScriptVariables();
            int[] rowIDs = { 10, 20 };
            string[] prompts = { "Main depot", "Backup depot" };
            for (int row = 0; row < rowIDs.Length; row++)
            {
                // The row index and the row ID differ: row 0 gets ID 10 and row 1 gets ID 20.
                variables.Add(row, rowIDs[row], new ScriptVar("name", "Instance name") { Value = "" });
                variables.Add(row, rowIDs[row], new ScriptVar("keys", "Keys to import") { Value = 0 });
                variables.Add(row, rowIDs[row], new ScriptVar("active", "Active") { Value = false });
                variables.SetPrompt(row, prompts[row]);
            }

            using (MultiVariableInputDialog dialog = new MultiVariableInputDialog(variables))
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    Console.WriteLine("Nothing was submitted.");
                    return 1;
                }
                for (int row = 0; row < variables.RowCount; row++)
                {
                    int rowID = variables.GetRowID(row);
                    Console.WriteLine("{0} (row {1}):", variables.GetPrompt(row), rowID);
                    foreach (ScriptVar variable in variables.Enumerate(row))
                    {
                        // Values are fetched by row ID and variable name, not by row index, so row
                        // 1 is looked up as 20.
                        Console.WriteLine("    {0} = {1} (variable: {2})", variable.Label, dialog.GetValue(rowID, variable.Name), variable);
                    }
                }
            }
            return 0;
        }
    }
}
