/*
 * Covers ScriptVariables, which groups ScriptVar objects into indexed rows that each carry a row
 * ID and a prompt, and MultiVariableInputDialog, which builds one typed input per variable and
 * writes edits back into the variables. The Windows collection keeps these WinForms facts from
 * running in parallel with others in that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PeldaZo.InteractiveScript;
using Xunit;

namespace PeldaZo.Tests
{
	[Collection("Windows")]
	public class ScriptVariablesTests
	{
		[Fact]
		public void FirstVariableStandsAloneUntilASecondMakesTheRows()
		{
			var variables = new ScriptVariables();
			var first = new ScriptVar("name", "Name") { Value = "" };
			// Add takes the row index, the row's ID and the variable.
			variables.Add(0, 10, first);
			variables.SetPrompt(0, "Main");

			// A single variable already makes one row.
			Assert.Equal(1, variables.RowCount);
			Assert.Equal(10, variables.GetRowID(0));
			Assert.Equal("Main", variables.GetPrompt(0));
			Assert.Equal(new[] { first }, variables.Enumerate(0));

			var second = new ScriptVar("keys", "Keys") { Value = 0 };
			var third = new ScriptVar("name", "Name") { Value = "" };
			variables.Add(0, 10, second);
			variables.Add(1, 20, third);
			variables.SetPrompt(1, "Backup");

			Assert.Equal(2, variables.RowCount);
			// Count is variables over all rows: two in row 0 plus one in row 1 gives 3.
			Assert.Equal(3, variables.Count);
			// An index past the last row gives -1 rather than throwing.
			Assert.Equal(new[] { 10, 20, -1 }, new[] { variables.GetRowID(0), variables.GetRowID(1), variables.GetRowID(2) });
			Assert.Equal(new[] { "Main", "Backup" }, new[] { variables.GetPrompt(0), variables.GetPrompt(1) });
			Assert.Equal(new[] { first, second }, variables.Enumerate(0));
			Assert.Same(third, variables.Get(1, 0));
			// Row 1 already has ID 20, so adding to it under ID 99 throws ArgumentException.
			Assert.Throws<ArgumentException>(() => variables.Add(1, 99, new ScriptVar("other")));

			// Cleared, it starts over as new: no rows, and a prompt set first is kept.
			variables.Clear();
			Assert.Equal(0, variables.RowCount);
			variables.SetPrompt(0, "Again");
			variables.Add(0, 30, first);
			Assert.Equal("Again", variables.GetPrompt(0));
		}

		private static IEnumerable<Control> AllControls(Control parent)
		{
			// Flattens the whole control tree depth first, each parent before its children.
			return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));
		}

		[Fact]
		public void DialogHasATypedInputForEachVariableAndReadsItBack()
		{
			var variables = new ScriptVariables();
			var name = new ScriptVar("name", "Name") { Value = "Depot" };
			var keys = new ScriptVar("keys", "Keys") { Value = 250 };
			var active = new ScriptVar("active", "Active") { Value = true };
			variables.Add(0, 10, name);
			variables.Add(0, 10, keys);
			variables.Add(0, 10, active);
			variables.Add(1, 20, new ScriptVar("name", "Name") { Value = "" });

			using (var dialog = new MultiVariableInputDialog(variables))
			{
				// Inputs are found by a ScriptVar in their Tag; one per variable across both rows
				// gives 4.
				var inputs = AllControls(dialog).Where(c => c.Tag is ScriptVar).ToList();
				Assert.Equal(4, inputs.Count);
				// Both name inputs are called "name", so they are told apart by order: the first
				// belongs to row ID 10.
				var nameBoxes = inputs.Where(c => c.Name == "name").Cast<TextBox>().ToList();
				// A NumericUpDown holds decimals, so the integer 250 reads back as 250m.
				var keysBox = (NumericUpDown)inputs.Single(c => c.Name == "keys");
				var activeBox = (CheckBox)inputs.Single(c => c.Name == "active");
				// Each input starts at its variable's value.
				Assert.Equal(new object[] { "Depot", 250m, true }, new[] { dialog.GetValue(10, "name"), dialog.GetValue(10, "keys"), dialog.GetValue(10, "active") });

				nameBoxes[0].Text = "North";
				nameBoxes[1].Text = "South";
				keysBox.Value = 12;
				activeBox.Checked = false;

				Assert.Equal("North", dialog.GetValue(10, "name"));
				Assert.Equal("South", dialog.GetValue(20, "name"));
				Assert.Equal(12m, dialog.GetValue(10, "keys"));
				Assert.Equal(false, dialog.GetValue(10, "active"));
				// Editing the controls writes straight through to the ScriptVar values; no button
				// is pressed.
				Assert.Equal(new object[] { "North", 12m, false }, new[] { name.Value, keys.Value, active.Value });
				// GetValue gives null both for an unknown name and for a name not in the given row
				// ID.
				Assert.Null(dialog.GetValue(10, "missing"));
				Assert.Null(dialog.GetValue(20, "keys"));
			}
			using (var empty = new MultiVariableInputDialog(new ScriptVariables()))
			{
				// With no variables the dialog has no variable inputs at all.
				Assert.DoesNotContain(AllControls(empty), c => c.Tag is ScriptVar);
			}
		}
	}
}
