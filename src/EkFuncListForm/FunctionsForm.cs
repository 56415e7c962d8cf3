/*
 * Lists an EkUDFList's functions in a list box whose rows stay index-aligned with the Functions
 * collection, so each handler maps a list index directly to a collection index. Adding creates the
 * EkUDF through the designer host when one exists, and removing destroys it there. Selecting a row
 * passes that function to the designer's selection service. The window's location and size persist
 * in application settings between openings, and closing clears the list's DesignerForm reference.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EkFunc;
using EkRtf_ClassLibrary.Properties;

namespace EkFuncListForm
{
	// The design-time editor of an EkUDFList's functions, opened by the
	// designer verb "Functions ..." (EkUDFListDesigner.ChangeFunctions)
	public partial class FunctionsForm : Form
	{
		
		internal Component FParentComponent;
		internal EkUDFListDesigner FOwnerDesigner;
		
		public FunctionsForm()
		{
			InitializeComponent();
		}
		// constructor
		
		// the EkUDFList whose functions are edited
		[Browsable(false)]
		public Component ParentComponent
		{
			get
			{
				return FParentComponent;
			}
			set
			{
				FParentComponent = value;
			}
		}
		
		// the designer of the EkUDFList; gives the designer host and selection service
		[Browsable(false)]
		public EkUDFListDesigner OwnerDesigner
		{
			get
			{
				return FOwnerDesigner;
			}
			set
			{
				FOwnerDesigner = value;
			}
		}
		
		internal EkUDFCollection Functions
		{
			get
			{
				// Casts ParentComponent to EkUDFList, so ParentComponent must hold one before the
				// form loads or any button is used.
				return (FParentComponent as EkUDFList).Functions;
			}
		}
		
		internal static string ItemText(EkUDF f)
		{
			// A null name shows as an empty row, so there is still exactly one row per function.
			return f.FunctionName ?? "";
		}
		
		internal void LoadFunctions()
		{
			// BeginUpdate and EndUpdate suspend repainting while every row is rebuilt.
			lbFunctions.BeginUpdate();
			lbFunctions.Items.Clear();
			int n_ = Functions.Count;
			for (int n = 0; n < n_; n++)
				lbFunctions.Items.Add(ItemText(Functions[n]));
			lbFunctions.EndUpdate();
		}
		
		// called by EkUDF.SetName when the function at index is renamed
		public void SelectedChanged(int index)
		{
			// Replaces only that row's text; index is valid because the rows mirror Functions one
			// to one.
			lbFunctions.Items[index] = ItemText(Functions[index]);
		}
		
		private void FunctionsForm_Load(object sender, EventArgs e)
		{
			Location = Settings.Default.WindowLocation;
			Size = Settings.Default.WindowSize;
			LoadFunctions();
		}
		
		private void FunctionsForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// When minimized or maximized, Bounds is not the normal window, so RestoreBounds gives
			// the size the window returns to.
			Rectangle r = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
			Settings.Default.WindowLocation = r.Location;
			Settings.Default.WindowSize = r.Size;
			Settings.Default.Save();
			
			(FParentComponent as EkUDFList).DesignerForm = null;
		}
		
		private void lbFunctions_SelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedIndex is -1 when no row is selected, for example after Remove or Clear.
			if (lbFunctions.SelectedIndex < 0 || FOwnerDesigner.selectionService == null)
				return;
			FOwnerDesigner.selectionService.SetSelectedComponents(new object[] {Functions[lbFunctions.SelectedIndex]});
		}
		
		private void btnAdd_Click(object sender, EventArgs e)
		{
			EkUDF f;
			if (FOwnerDesigner.host != null)
				f = FOwnerDesigner.host.CreateComponent(typeof(EkUDF)) as EkUDF;
			else
				f = new EkUDF();
			Functions.Add(f);
			// Items.Add returns the new row's index; selecting it raises SelectedIndexChanged, so
			// the new function is also selected in the designer.
			lbFunctions.SelectedIndex = lbFunctions.Items.Add(ItemText(f));
		}
		
		private void btnRemove_Click(object sender, EventArgs e)
		{
			int i = lbFunctions.SelectedIndex;
			if (i < 0)
				return;
			EkUDF f = Functions[i];
			// Removes from the collection and the list at the same index before destroying the
			// component, so rows and functions stay aligned.
			Functions.Remove(f);
			lbFunctions.Items.RemoveAt(i);
			if (FOwnerDesigner.host != null)
				FOwnerDesigner.host.DestroyComponent(f);
		}
	}
}
