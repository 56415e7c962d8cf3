/*
 * Defines named user functions as design-time components. They are kept in a typed collection
 * owned by a list component, and a designer opens an editing form for that list. Renaming an EkUDF
 * asks its owner collection to reject duplicate names, and the collection keeps each item's owner
 * reference in step with membership. The designer caches design services and offers one verb that
 * opens or reactivates the form. When the designer is disposed, it detaches reports that point at
 * the list and destroys the list's functions through the designer host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Runtime.CompilerServices;
using EkRtfCons;
using EkRtfBase;

namespace EkFunc
{
	public class EkUDFEventArgs : EventArgs
	{
		public object[] Args;
		public int ArgCount;
		public object UDFResult;
	}
	
	[Serializable()]
	[ToolboxItem(false)]
	[DesignTimeVisible(false)]
	public class EkUDF : Component
	{
		
		/// <summary>
		/// Holds at most one handler, because the event accessors below replace the stored delegate
		/// instead of combining delegates.
		/// </summary>
		internal EkUDFOnCalculate FOnCalculate;
		/// <summary>
		/// Add, OnInsert and SetEkUDF set this field, and OnRemove and Remove clear it, so it is
		/// null while the function is unowned.
		/// </summary>
		internal EkUDFCollection FOwnerCollection;
		internal string FName;
		internal ushort FArgMinCount;
		internal ushort FArgMaxCount;
		internal EkUDFResultType FResultType;
		
		/// <summary>
		/// Accepts A-Z, a-z, underscores, and digits anywhere except the first position, comparing
		/// by char code. An empty string passes because the loop never runs. Example: "_x1" passes,
		/// "1x" fails at n = 0, and "a-b" fails at the dash.
		/// </summary>
		protected internal bool CheckName(string s)
		{
			{bool result = true;
				int n_ = s.Length;
				for (int n = 0; n < n_; n++)
				{
					char c = s[n];
					if (c.CompareTo('A') < 0 || c.CompareTo('Z') > 0)
						if (c.CompareTo('a') < 0 || c.CompareTo('z') > 0)
							if (c != '_')
								if (c.CompareTo('0') < 0 || c.CompareTo('9') > 0 || n <= 0)
								{
									result = false;
									break;
								}
				}
			return result;
			}
		}
		
		/// <summary>
		/// Raising the minimum above the maximum pulls the maximum up with it. For example, with
		/// min 0 and max 2, setting min to 5 gives min 5 and max 5.
		/// </summary>
		protected internal void SetArgMinCount(ushort Value)
		{
			if (FArgMinCount == Value)
				return;
			FArgMinCount = Value;
			
			if (FArgMaxCount >= FArgMinCount)
				return;
			FArgMaxCount = FArgMinCount;
		}
		
		/// <summary>
		/// Lowering the maximum below the minimum drags the minimum down. For example, with min 3
		/// and max 4, setting max to 1 gives both 1.
		/// </summary>
		protected internal void SetArgMaxCount(ushort Value)
		{
			if (FArgMaxCount == Value)
				return;
			FArgMaxCount = Value;
			
			if (FArgMinCount <= FArgMaxCount)
				return;
			FArgMinCount = FArgMaxCount;
		}
		
		/// <summary>
		/// Trim is called on Value, so it must not be null. All checks run before FName is
		/// assigned, so a rejected rename leaves the old name in place.
		/// </summary>
		protected internal void SetName(string Value)
		{
			Value = Value.Trim();
			if (String.Compare(FName, Value) == 0)
				return;
			
			// A change of case only skips the duplicate check, because the case-insensitive lookup
			// would find this function itself. For example, renaming "sum" to "Sum" goes through.
			if (FOwnerCollection != null && String.Compare(FName, Value, true) != 0)
				FOwnerCollection.CheckExceptionExistingName(Value);
			
			// Only non-empty names are checked for legal characters, so the name can be cleared.
			if (String.Compare(Value, "") > 0 && ! CheckName(Value))
				throw new Exception("Illegal function name " + Value);
			
			FName = Value;
			if (FOwnerCollection != null && FOwnerCollection.EkUDFList.DesignerForm != null)
				FOwnerCollection.EkUDFList.DesignerForm.SelectedChanged(FOwnerCollection.IndexOf(this));
		}
		
		[MethodImpl(MethodImplOptions.Synchronized)]
		public EkUDFOnCalculate get_OnCalculate()
		{
			return FOnCalculate;
		}
		
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void set_OnCalculate(EkUDFOnCalculate Value)
		{
			FOnCalculate = Value;
		}
		
		/// <summary>
		/// Adding a handler replaces the current one. Removing a handler clears it only when the
		/// delegate equals the stored one, so removing any other delegate has no effect.
		/// </summary>
		public event EkUDFOnCalculate OnCalculate
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				set_OnCalculate(value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				if (get_OnCalculate() != value)
					return;
				set_OnCalculate(null);
			}
		}
		
		[Browsable(false)]
		public EkUDFCollection OwnerCollection
		{
			get
			{
				return FOwnerCollection;
			}
		}
		
		public EkUDF()
		{
			FOnCalculate = null;
			FOwnerCollection = null;
			FArgMinCount = 0;
			FArgMaxCount = 0;
			FResultType = EkUDFResultType.udfrEkReportVariable;
		}
		// constructor
		
		public EkUDF(EkUDFCollection OwnerCollection_)
		{
			FOnCalculate = null;
			// This only records the owner; the function is not a member until it is added to that
			// collection or inserted into it.
			FOwnerCollection = OwnerCollection_;
			FArgMinCount = 0;
			FArgMaxCount = 0;
			FResultType = EkUDFResultType.udfrEkReportVariable;
		}
		// constructor
		
		[Browsable(true)]
		public string FunctionName
		{
			get
			{
				return FName;
			}
			set
			{
				SetName(value);
			}
		}
		
		[Browsable(true)]
		public ushort ArgMinCount
		{
			get
			{
				return FArgMinCount;
			}
			set
			{
				SetArgMinCount(value);
			}
		}
		
		[Browsable(true)]
		public ushort ArgMaxCount
		{
			get
			{
				return FArgMaxCount;
			}
			set
			{
				SetArgMaxCount(value);
			}
		}
		
		[Browsable(true)]
		public EkUDFResultType ResultType
		{
			get
			{
				return FResultType;
			}
			set
			{
				FResultType = value;
			}
		}
	}
	
	[Serializable()]
	public class EkUDFCollection : System.Collections.CollectionBase
	{
		
		internal EkUDFList FEkUDFList;
		
		internal EkUDF GetEkUDF(int Index)
		{
			return (EkUDF) List[Index];
		}
		
		/// <summary>
		/// Assigning through List runs OnValidate and OnSet, which check only the type; no
		/// duplicate-name check is made on this path.
		/// </summary>
		internal void SetEkUDF(int Index, EkUDF Value)
		{
			List[Index] = Value;
			Value.FOwnerCollection = this;
		}
		
		internal void VerifyType(object Value)
		{
			if (! (Value is EkUDF))
				throw new Exception("Invalid Type - EkUDF list item expected");
		}
		
		/// <summary>
		/// CollectionBase calls this before the item is stored, so a clashing non-empty name throws
		/// and the insertion does not happen.
		/// </summary>
		protected override void OnInsert(int Index, object Value)
		{
			VerifyType(Value);
			CheckExceptionExistingName((Value as EkUDF).FunctionName);
			(Value as EkUDF).FOwnerCollection = this;
		}
		
		protected override void OnRemove(int Index, object Value)
		{
			base.OnRemove(Index, Value);
			(Value as EkUDF).FOwnerCollection = null;
		}
		
		protected override void OnSet(int Index, object OldValue, object NewValue)
		{
			VerifyType(NewValue);
		}
		
		protected override void OnValidate(object Value)
		{
			VerifyType(Value);
		}
		
		/// <summary>
		/// An item that is already a member is left alone and -1 is returned. Otherwise List.Add
		/// runs OnInsert, so a name clash throws before anything is stored.
		/// </summary>
		public int Add(EkUDF Value)
		{
			{int result = - 1;
				if (!List.Contains(Value))
				{
					result = List.Add(Value);
					Value.FOwnerCollection = this;
				}
			return result;
			}
		}
		
		public int IndexOf(EkUDF Value)
		{
			return List.IndexOf(Value);
		}
		
		public void Insert(int Index, EkUDF Value)
		{
			List.Insert(Index, Value);
		}
		
		/// <summary>
		/// CollectionBase throws if Value is not a member, and then the owner reference is left
		/// unchanged.
		/// </summary>
		public void Remove(EkUDF Value)
		{
			List.Remove(Value);
			Value.FOwnerCollection = null;
		}
		
		public EkUDFCollection(EkUDFList FnList)
		{
			FEkUDFList = FnList;
		}
		
		[Browsable(false)]
		public EkUDF this[int Index]
		{
			get
			{
				return GetEkUDF(Index);
			}
			set
			{
				SetEkUDF(Index, value);
			}
		}
		
		[Browsable(false)]
		public EkUDFList EkUDFList
		{
			get
			{
				return FEkUDFList;
			}
		}
		
		/// <summary>
		/// Empty names never clash, so any number of unnamed functions can coexist. The lookup
		/// searches the list's Functions collection.
		/// </summary>
		public void CheckExceptionExistingName(string Value)
		{
			if (string.Compare(Value, "") > 0 && EkUDFList.FindFunction(Value) > - 1)
				throw new Exception("User defined function with name " + Value + " already exists");
		}
		
		public bool Contains(EkUDF Value)
		{
			return List.Contains(Value);
		}
		
		public EkUDF get_Udf(int Index)
		{
			return GetEkUDF(Index);
		}
		public void set_Udf(int Index, EkUDF Value)
		{
			SetEkUDF(Index, Value);
		}
	}
	
	[Designer(typeof(EkUDFListDesigner))]
	[ToolboxItem(true)]
	[ToolboxBitmap(typeof(EkUDFList))]
	public class EkUDFList : Component
	{
		private System.ComponentModel.Container Components = null;
		
		internal EkUDFCollection FFunctions;
		internal EkFuncListForm.FunctionsForm FDesignerForm;
		
		protected internal bool Disposed_;
		
#region " Windows Form Designer generated code "
		// Required by the Component Designer
		
		private void InitializeComponent()
		{
            this.Components = new System.ComponentModel.Container();
		}
#endregion
		
		/// <summary>
		/// Both constructors share this step; the collection is given this list so that its name
		/// checks search here.
		/// </summary>
		internal void CommonCreate()
		{
			FFunctions = new EkUDFCollection(this);
			FDesignerForm = null;
		}
		
		protected override void Dispose(bool Disposing)
		{
            if (Disposing)
            {
                if ((Components != null))
                    Components.Dispose();
            }
			base.Dispose(Disposing);
		}
		
		[Browsable(false)]
		public int Count
		{
			get
			{
				return GetCount();
			}
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		public EkUDFCollection Functions
		{
			get
			{
				return FFunctions;
			}
			set
			{
				FFunctions = value;
			}
		}
		
		[Browsable(false)]
		public EkFuncListForm.FunctionsForm DesignerForm
		{
			get
			{
				return FDesignerForm;
			}
			set
			{
				FDesignerForm = value;
			}
		}
		
		public EkUDFList() : base()
		{
			InitializeComponent();
			CommonCreate();
		}
		// constructor
		
		public EkUDFList(System.ComponentModel.IContainer Container) : base()
		{
			
			// This call is required by the Component Designer.
			Container.Add(this);
			
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			CommonCreate();
		}
		// constructor
		
		protected internal int GetCount()
		{
			return Functions.Count;
		}
		
		/// <summary>
		/// Disposed_ makes every call after the first return at once.
		/// </summary>
		public virtual void Destroy()
		{
			if (Disposed_)
				return;
			Dispose();
			Disposed_ = true;
		}

		/// <summary>
		/// Returns the index of the first function whose trimmed, upper-cased name equals the
		/// trimmed, upper-cased argument, or -1 if there is none. Functions with a null name are
		/// skipped. Example: " sum " becomes "SUM" and matches a function named "Sum".
		/// </summary>
		public int FindFunction(string Name)
		{
			Name = Name.ToUpper().Trim();
			{int result = -1;
				string item;

				int n_ = Functions.Count - 1;
				for (int n = 0; n <= n_; n++)
				{
					item = Functions[n].FunctionName;
					if (item != null && 
					    String.Compare(Name, item.Trim().ToUpper()) == 0)
					{
						result = n;
						break;
					}
				}
			return result;
			}
		}
	}
	
	public class EkUDFListDesigner : ComponentDesigner
	{
		
		internal DesignerVerbCollection actions;
		
		public IComponentChangeService changeService;
		public IDesignerEventService eventService;
		public IDesignerHost host;
		public IDesignerOptionService optionService;
		public IEventBindingService eventBindingService;
		public IReferenceService referenceService;
		public ISelectionService selectionService;
		
		/// <summary>
		/// Handler for the Functions verb. ShadowProperties falls back to the component's own
		/// Functions value. An open form is brought forward instead of opening a second one. A new
		/// form is linked to the list and to this designer before it is shown modelessly.
		/// </summary>
		public void ChangeFunctions(object sender, EventArgs e)
		{
			EkUDFList l = (ShadowProperties["Functions"] as EkUDFCollection).EkUDFList;
			
			if (l.DesignerForm != null)
			{
				l.DesignerForm.Activate();
				return;
			}
			EkFuncListForm.FunctionsForm f = new EkFuncListForm.FunctionsForm();
			
			f.ParentComponent = l;
			(f.ParentComponent as EkUDFList).DesignerForm = f;
			f.OwnerDesigner = this;
			
			f.Text = f.ParentComponent.ToString() + " Functions";
			f.Show();
		}
		
		internal void eventService_ActiveDesignerChanged(object sender, ActiveDesignerEventArgs e)
		{
			if (e.NewDesigner == null)
				return;
			IDesignerHost dh = e.NewDesigner;
			
		}
		
		internal void ChangeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			string.Format("{0}, {1}", e.Component, e.Member);
		}
		
		internal void ChangeService_ComponentAdded(object sender, ComponentEventArgs e)
		{
		}
		
		internal void ChangeService_ComponentRemoved(object sender, ComponentEventArgs e)
		{
		}
		
		internal void ChangeService_ComponentRemoving(object sender, ComponentEventArgs e)
		{
		}

		internal void selectionService_SelectionChanged(object sender, EventArgs e)
		{
		}
		
		/// <summary>
		/// Missing services leave their fields null, and handlers are hooked only on the services
		/// that are available.
		/// </summary>
		internal void InitializeServices()
		{
			changeService = GetService(typeof(IComponentChangeService)) as IComponentChangeService;
			if (changeService != null)
			{
				changeService.ComponentChanged += new ComponentChangedEventHandler(ChangeService_ComponentChanged);
				changeService.ComponentAdded += new ComponentEventHandler(ChangeService_ComponentAdded);
				changeService.ComponentRemoved += new ComponentEventHandler(ChangeService_ComponentRemoved);
				changeService.ComponentRemoving += new ComponentEventHandler(ChangeService_ComponentRemoving);
			}
			
			selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
			if (selectionService != null)
				selectionService.SelectionChanged += selectionService_SelectionChanged;
			
			eventService = GetService(typeof(IDesignerEventService)) as IDesignerEventService;
			if (eventService != null)
				eventService.ActiveDesignerChanged += new ActiveDesignerEventHandler(eventService_ActiveDesignerChanged);
			
			host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			
			optionService = GetService(typeof(IDesignerOptionService)) as IDesignerOptionService;
			eventBindingService = GetService(typeof(IEventBindingService)) as IEventBindingService;
			referenceService = GetService(typeof(IReferenceService)) as IReferenceService;
		}
		
		[Browsable(false)]
		public override DesignerVerbCollection Verbs
		{
			get
			{
				if (actions == null)
				{
					actions = new DesignerVerbCollection();
					actions.Add(new DesignerVerb("Functions ...", ChangeFunctions));
				}
				return actions;
			}
		}
		
		/// <summary>
		/// Report references are not cleared while the host is loading. The handlers are detached
		/// after the references are cleared.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (!host.Loading)
					ClearEkRtfReferences();
				
				if (changeService != null)
				{
					changeService.ComponentChanged -= new ComponentChangedEventHandler(ChangeService_ComponentChanged);
					changeService.ComponentAdded -= new ComponentEventHandler(ChangeService_ComponentAdded);
					changeService.ComponentRemoved -= new ComponentEventHandler(ChangeService_ComponentRemoved);
					changeService.ComponentRemoving -= new ComponentEventHandler(ChangeService_ComponentRemoving);
				}
				
				if (eventService != null)
					eventService.ActiveDesignerChanged -= new ActiveDesignerEventHandler(eventService_ActiveDesignerChanged);

				if (selectionService != null)
					selectionService.SelectionChanged -= selectionService_SelectionChanged;
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// base.Initialize must run first, because GetService queries the site of the component it
		/// associates.
		/// </summary>
		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			InitializeServices();
		}
		
		/// <summary>
		/// Without the reference service nothing is cleared. Every EkBaseReport whose UDFList
		/// equals this list has that property set to null. Then each function in the collection is
		/// destroyed through the designer host.
		/// </summary>
		internal void ClearEkRtfReferences()
		{
			if (referenceService == null)
				return;
			EkUDFCollection l = ShadowProperties["Functions"] as EkUDFCollection;
			EkUDFList lStd = l.EkUDFList;
			
			object[] ro;
			ro = referenceService.GetReferences(typeof(EkBaseReport));
			
			int n_ = ro != null ? ro.Length : 0;

			for (int n = 0; n < n_; n++)
			{
				if (Object.Equals((ro[n] as EkBaseReport).UDFList, lStd))
					(ro[n] as EkBaseReport).UDFList = null;
			}
				
            for (int n = 0; n < l.Count; n++)
                host.DestroyComponent(l[n]);
		}
	}
}
