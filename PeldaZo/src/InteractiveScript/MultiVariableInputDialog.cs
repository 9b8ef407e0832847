/*
 * Builds an input grid from an IScriptVariables source. Each variable row becomes a grid row, with
 * its prompt in column 0 and one editor per variable, chosen by the type of the variable's value.
 * Bold headers above the editors come from the first row's labels. Each editor carries its
 * ScriptVar in Tag, so edits are written straight back into the variables, while GetValue reads
 * the live editors by row ID and variable name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PeldaZo.InteractiveScript
{
	public partial class MultiVariableInputDialog : Form
	{
		/// <summary>
		/// Editors are keyed as "rowID_variableName". GetValue rebuilds the same key, and a
		/// repeated key makes Add throw.
		/// </summary>
		Dictionary<string, Control> controls = new Dictionary<string, Control>();

		private IScriptVariables scriptVariables;

		public MultiVariableInputDialog(IScriptVariables scriptVars)
		{
			InitializeComponent();
			scriptVariables = scriptVars;

			// The designer's placeholder headers are taken out so the grid starts empty for the
			// rows and headers built below.
			tblGrid.Controls.Remove(lblHeader1);
			tblGrid.Controls.Remove(lblHeader2);
			lblHeader1.Visible = false;
			lblHeader2.Visible = false;

			if (scriptVariables != null)
			{
				tblGrid.ColumnStyles[0] = new ColumnStyle(SizeType.AutoSize);
				tblGrid.ColumnStyles[1] = new ColumnStyle(SizeType.AutoSize);

				for (int row = 0; row < scriptVariables.RowCount; row++)
				{
					int col = 0;

					tblGrid.GrowStyle = TableLayoutPanelGrowStyle.AddColumns;

					foreach (ScriptVar variable in scriptVariables.Enumerate(row))
					{
						// Values that are not a string, int or bool keep this bare Control, which
						// has no change handler and is read back through Text.
						Control control = new Control();

						if (variable.Value is string)
						{
							control = new TextBox();
							control.Width = 130;
							control.Text = (string)variable.Value;
							control.TextChanged += new EventHandler(inputControl_TextChanged);
						}
						else if (variable.Value is int)
						{
							// The range is widened to fit the value: 250 gives 0 to 250, -5 gives
							// -5 to 100, and 40 gives 0 to 100.
							control = new NumericUpDown();
							control.Width = 80;
							(control as NumericUpDown).Minimum = Math.Min(0, (int)variable.Value);
							(control as NumericUpDown).Maximum = Math.Max(100, (int)variable.Value);
							(control as NumericUpDown).Value = (int)variable.Value;
							(control as NumericUpDown).ValueChanged += new EventHandler(inputControl_ValueChanged);
						}
						else if (variable.Value is bool)
						{
							control = new CheckBox();
							(control as CheckBox).AutoSize = true;
							(control as CheckBox).Checked = (bool)variable.Value;
							(control as CheckBox).CheckedChanged += new EventHandler(inputControl_CheckedChanged);
						}

						string name = string.Format("{0}_{1}", scriptVariables.GetRowID(row), variable.Name);
						control.Name = variable.Name;
						control.Tag = variable;
						control.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;

						this.controls.Add(name, control);

						// Column 0 holds the prompt and grid row 0 holds the headers, so variable
						// col of data row row lands one column right and one row down.
						tblGrid.Controls.Add(control, col + 1, row + 1);

						// Headers are added only for the first row, so each column's header is the
						// label of the first row's variable in that column.
						if (row == 0)
						{
							var lbl = new Label();
							lbl.AutoSize = true;

							lbl.Font = new System.Drawing.Font(lbl.Font, System.Drawing.FontStyle.Bold);

							lbl.Anchor = AnchorStyles.Bottom;

							lbl.Margin = new Padding(0, 0, 0, 4);
							lbl.Text = variable.Label;

							this.tblGrid.Controls.Add(lbl);
							tblGrid.SetColumn(lbl, col + 1);
							tblGrid.SetRow(lbl, 0);
						}

						col++;

						// Keeps one spare column style ahead. After the first variable col is 1,
						// so with two initial styles a third is added, and the next variable goes
						// to column 2.
						if ((col + 1) >= tblGrid.ColumnStyles.Count)
						{
							tblGrid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, 1));
							tblGrid.ColumnCount = tblGrid.ColumnStyles.Count;
						}
					}

					Label lblPrompt = new Label();
					lblPrompt.Text = scriptVariables.GetPrompt(row);
					lblPrompt.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
					lblPrompt.Dock = DockStyle.Fill;
					tblGrid.Controls.Add(lblPrompt, 0, row + 1);

					tblGrid.GrowStyle = TableLayoutPanelGrowStyle.AddRows;

					tblGrid.RowStyles.Add(new RowStyle(SizeType.AutoSize));
					tblGrid.RowCount = tblGrid.RowStyles.Count;
					tblGrid.Height += 26;

				}
			}

			this.Load += new EventHandler(MultiVariableInputDialog_Load);
		}

		private void inputControl_CheckedChanged(object sender, EventArgs e)
		{
			var prop = (sender as Control).Tag as ScriptVar;
			if (prop != null)
				prop.Value = (sender as CheckBox).Checked;
		}

		/// <summary>
		/// NumericUpDown.Value is a decimal, so after an edit the variable holds a decimal rather
		/// than the int it started with.
		/// </summary>
		private void inputControl_ValueChanged(object sender, EventArgs e)
		{
			var prop = (sender as Control).Tag as ScriptVar;
			if (prop != null)
				prop.Value = (sender as NumericUpDown).Value;
		}

		private void inputControl_TextChanged(object sender, EventArgs e)
		{
			var prop = (sender as Control).Tag as ScriptVar;
			if (prop != null)
				prop.Value = (sender as Control).Text;
		}

		private void MultiVariableInputDialog_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Reads the editor, not the ScriptVar. rowId is the ID that GetRowID returns, not the row
		/// index, and an unknown key returns null.
		/// </summary>
		public object GetValue(int rowId, string variablename)
		{
			var name = string.Format("{0}_{1}", rowId, variablename);

			if (controls.ContainsKey(name))
			{
				var control = controls[name];

				if (control is CheckBox)
					return (control as CheckBox).Checked;
				else if (control is NumericUpDown)
					return (control as NumericUpDown).Value;
				else
					return control.Text;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Only user-initiated closes are questioned. Any answer but Yes cancels the close and
		/// keeps the dialog open.
		/// </summary>
		private void MultiVariableInputDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing 
				&& MessageBox.Show("Do you really want to cancel the upgrade process?\r\n\r\nIf you cancel now you will have to start the upgrade process from scratch!",
						"Really Cancel?",
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
			{
				e.Cancel = true;
			}
		}
	}
}
