/*
 * Tests the designer verb that opens the editor form for an EkUDFList's functions, both on its own
 * and on a design surface. OpenByVerb invokes the verb by its text and returns the form the list
 * exposes as DesignerForm, and Find looks up controls by name inside it. On a surface, a minimal
 * selection service replaces the surface's own so that non-control components can be selected.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EkFunc;
using Xunit;

namespace EkRtf.Tests
{
	public class FunctionsFormTests
	{
		// Mono's own selection service takes only controls
		class Surface : DesignSurface
		{
			/// <summary>
			/// AddService throws when the type is already registered, so the existing selection
			/// service is removed first.
			/// </summary>
			public Surface(ISelectionService selection)
			{
				ServiceContainer.RemoveService(typeof(ISelectionService));
				ServiceContainer.AddService(typeof(ISelectionService), selection);
			}
		}

		/// <summary>
		/// Stores whatever collection it is handed, of any object type, and ignores the selection
		/// type; its events accept and drop handlers, so no change is ever raised.
		/// </summary>
		class Selection : ISelectionService
		{
			ICollection selected = new object[0];
			public event EventHandler SelectionChanged { add { } remove { } }
			public event EventHandler SelectionChanging { add { } remove { } }
			public bool GetComponentSelected(object component) { return selected.Cast<object>().Contains(component); }
			public ICollection GetSelectedComponents() { return selected; }
			public void SetSelectedComponents(ICollection components) { selected = components; }
			public void SetSelectedComponents(ICollection components, SelectionTypes selectionType) { selected = components; }
			public object PrimarySelection { get { return selected.Cast<object>().FirstOrDefault(); } }
			public int SelectionCount { get { return selected.Count; } }
		}

		static Form OpenByVerb(EkUDFListDesigner designer, EkUDFList list)
		{
			// Single fails unless exactly one verb has this text; the verb must leave a visible
			// form recorded on the list.
			designer.Verbs.Cast<DesignerVerb>().Single(v => v.Text == "Functions ...").Invoke();
			Assert.NotNull(list.DesignerForm);
			Assert.True(list.DesignerForm.Visible);
			return list.DesignerForm;
		}

		static T Find<T>(Form f, string name) where T : Control
		{
			// Searches nested containers too; Single fails if the name is missing or repeated, and
			// the cast fails on a wrong control type.
			return (T) f.Controls.Find(name, true).Single();
		}

		[Fact]
		public void VerbOpensEditorOfTheListsFunctions()
		{
			var list = new EkUDFList();
			list.Functions.Add(new EkUDF { FunctionName = "Alpha" });
			list.Functions.Add(new EkUDF { FunctionName = "Beta" });
			var designer = new EkUDFListDesigner();
			designer.Initialize(list);

			var form = OpenByVerb(designer, list);
			var lb = Find<ListBox>(form, "lbFunctions");
			Assert.Equal(new[] { "Alpha", "Beta" }, lb.Items.Cast<string>());

			// The rename must reach the open list box with no click, so the form follows changes
			// made to the functions.
			list.Functions[1].FunctionName = "Gamma";
			Assert.Equal(new[] { "Alpha", "Gamma" }, lb.Items.Cast<string>());

			Find<Button>(form, "btnAdd").PerformClick();
			Assert.Equal(3, list.Count);
			Assert.Equal(3, lb.Items.Count);

			lb.SelectedIndex = 0;
			Find<Button>(form, "btnRemove").PerformClick();
			// The added function has a null name, which the list box shows as an empty string.
			Assert.Equal(new[] { "Gamma", null }, list.Functions.Cast<EkUDF>().Select(u => u.FunctionName));
			Assert.Equal(new[] { "Gamma", "" }, lb.Items.Cast<string>());

			// the verb activates the open form; closing clears it and keeps its place for the next one
			designer.Verbs[0].Invoke();
			// A second invoke returns the open form instead of opening another.
			Assert.Same(form, list.DesignerForm);
			// Picks a location that differs from the current one, so the reopened form's location
			// can only come from the place saved on close.
			var place = form.Location == new Point(123, 77) ? new Point(131, 85) : new Point(123, 77);
			form.Location = place;
			form.Close();
			Assert.Null(list.DesignerForm);
			form = OpenByVerb(designer, list);
			Assert.Equal(place, form.Location);
			form.Close();
		}

		[Fact]
		public void InADesignerAddRemoveAndSelectGoThroughTheHost()
		{
			var selection = new Selection();
			var surface = new Surface(selection);
			// Loading a root component creates the designer host; the list is then created through
			// the host so that it gets its designer.
			surface.BeginLoad(typeof(UserControl));
			var host = (IDesignerHost) surface.GetService(typeof(IDesignerHost));
			var list = (EkUDFList) host.CreateComponent(typeof(EkUDFList));
			var designer = (EkUDFListDesigner) host.GetDesigner(list);

			var form = OpenByVerb(designer, list);
			Find<Button>(form, "btnAdd").PerformClick();
			var udf = list.Functions[0];
			// Add goes through the host, so the new function joins the container and becomes the
			// primary selection.
			Assert.Contains(udf, host.Container.Components.Cast<object>());
			Assert.Same(udf, selection.PrimarySelection);

			Find<Button>(form, "btnRemove").PerformClick();
			Assert.Equal(0, list.Count);
			// Remove destroys the component through the host, taking it out of the container.
			Assert.DoesNotContain(udf, host.Container.Components.Cast<object>());
			form.Close();
			surface.Dispose();
		}
	}
}
