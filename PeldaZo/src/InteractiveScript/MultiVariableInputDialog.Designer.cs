namespace PeldaZo.InteractiveScript
{
	partial class MultiVariableInputDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiVariableInputDialog));
			this.tblGrid = new System.Windows.Forms.TableLayoutPanel();
			this.lblHeader2 = new System.Windows.Forms.Label();
			this.lblHeader1 = new System.Windows.Forms.Label();
			this.pnlScroller = new System.Windows.Forms.Panel();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.tblGrid.SuspendLayout();
			this.pnlScroller.SuspendLayout();
			this.SuspendLayout();
			// 
			// tblGrid
			// 
			this.tblGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.tblGrid.ColumnCount = 2;
			this.tblGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tblGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tblGrid.Controls.Add(this.lblHeader2, 0, 1);
			this.tblGrid.Controls.Add(this.lblHeader1, 1, 0);
			this.tblGrid.Location = new System.Drawing.Point(3, 3);
			this.tblGrid.Name = "tblGrid";
			this.tblGrid.RowCount = 2;
			this.tblGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.tblGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tblGrid.Size = new System.Drawing.Size(626, 56);
			this.tblGrid.TabIndex = 0;
			// 
			// lblHeader2
			// 
			this.lblHeader2.AutoSize = true;
			this.lblHeader2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblHeader2.Location = new System.Drawing.Point(3, 27);
			this.lblHeader2.Name = "lblHeader2";
			this.lblHeader2.Size = new System.Drawing.Size(172, 29);
			this.lblHeader2.TabIndex = 4;
			this.lblHeader2.Text = "PROMPTS [WILL BE REPLACED]";
			this.lblHeader2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblHeader1
			// 
			this.lblHeader1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.lblHeader1.AutoSize = true;
			this.lblHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblHeader1.Location = new System.Drawing.Point(299, 14);
			this.lblHeader1.Name = "lblHeader1";
			this.lblHeader1.Size = new System.Drawing.Size(205, 13);
			this.lblHeader1.TabIndex = 3;
			this.lblHeader1.Text = "HEADERS.. [WILL BE REPLACED]";
			// 
			// pnlScroller
			// 
			this.pnlScroller.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlScroller.AutoScroll = true;
			this.pnlScroller.Controls.Add(this.tblGrid);
			this.pnlScroller.Location = new System.Drawing.Point(12, 12);
			this.pnlScroller.Name = "pnlScroller";
			this.pnlScroller.Size = new System.Drawing.Size(632, 255);
			this.pnlScroller.TabIndex = 1;
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnOk.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnOk.ForeColor = System.Drawing.Color.Black;
			this.btnOk.Location = new System.Drawing.Point(538, 274);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(103, 32);
			this.btnOk.TabIndex = 4;
			this.btnOk.Text = "Submit";
			this.btnOk.UseVisualStyleBackColor = false;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnCancel.ForeColor = System.Drawing.Color.Black;
			this.btnCancel.Location = new System.Drawing.Point(429, 274);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(103, 32);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = false;
			// 
			// MultiVariableInputDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(656, 316);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.pnlScroller);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MultiVariableInputDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Please Provide The Required Information ";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MultiVariableInputDialog_FormClosing);
			this.tblGrid.ResumeLayout(false);
			this.tblGrid.PerformLayout();
			this.pnlScroller.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tblGrid;
		private System.Windows.Forms.Label lblHeader2;
		private System.Windows.Forms.Label lblHeader1;
		private System.Windows.Forms.Panel pnlScroller;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;

	}
}
