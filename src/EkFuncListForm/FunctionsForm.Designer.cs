namespace EkFuncListForm
{
	partial class FunctionsForm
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
		
#region " Windows Form Designer generated code "
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lbFunctions = new System.Windows.Forms.ListBox();
			this.pnButtons = new System.Windows.Forms.Panel();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnRemove = new System.Windows.Forms.Button();
			this.pnButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// lbFunctions
			// 
			this.lbFunctions.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbFunctions.IntegralHeight = false;
			this.lbFunctions.Location = new System.Drawing.Point(0, 0);
			this.lbFunctions.Name = "lbFunctions";
			this.lbFunctions.Size = new System.Drawing.Size(386, 193);
			this.lbFunctions.TabIndex = 0;
			this.lbFunctions.SelectedIndexChanged += new System.EventHandler(this.lbFunctions_SelectedIndexChanged);
			// 
			// pnButtons
			// 
			this.pnButtons.Controls.Add(this.btnAdd);
			this.pnButtons.Controls.Add(this.btnRemove);
			this.pnButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnButtons.Location = new System.Drawing.Point(0, 193);
			this.pnButtons.Name = "pnButtons";
			this.pnButtons.Size = new System.Drawing.Size(386, 34);
			this.pnButtons.TabIndex = 1;
			// 
			// btnAdd
			// 
			this.btnAdd.Location = new System.Drawing.Point(6, 6);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(75, 23);
			this.btnAdd.TabIndex = 0;
			this.btnAdd.Text = "&Add";
			this.btnAdd.UseVisualStyleBackColor = true;
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnRemove
			// 
			this.btnRemove.Location = new System.Drawing.Point(87, 6);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(75, 23);
			this.btnRemove.TabIndex = 1;
			this.btnRemove.Text = "&Remove";
			this.btnRemove.UseVisualStyleBackColor = true;
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// FunctionsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(386, 227);
			this.Controls.Add(this.lbFunctions);
			this.Controls.Add(this.pnButtons);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "FunctionsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Functions";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FunctionsForm_FormClosed);
			this.Load += new System.EventHandler(this.FunctionsForm_Load);
			this.pnButtons.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		
#endregion
		
		private System.Windows.Forms.ListBox lbFunctions;
		private System.Windows.Forms.Panel pnButtons;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnRemove;
	}
}
