// Plain stand-in for the Revit API, namespace Autodesk.Revit.UI. Revit is the host and is not rebuilt:
// only the types and members the built code calls. The ribbon keeps the tabs, panels and items added to
// it; task dialogs and prompts print their text to the console and answer with their default; a host
// raises ViewActivated and Idling through the Raise methods.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    #region Add-in entry points

    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1,
    }

    public partial interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    public partial interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public partial interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public partial class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    #endregion

    #region Applications and documents

    /// <summary>The application as an add-in sees it at startup: its ribbon and its UI events.</summary>
    public partial class UIControlledApplication
    {
        private readonly List<string> _tabs = new List<string>();
        private readonly List<KeyValuePair<string, RibbonPanel>> _panels = new List<KeyValuePair<string, RibbonPanel>>();

        /// <summary>
        /// This constructor is public so a host can build the object, while Revit creates the
        /// instance itself and passes it to OnStartup.
        /// </summary>
        public UIControlledApplication(ControlledApplication controlledApplication)
        {
            ControlledApplication = controlledApplication;
        }

        public ControlledApplication ControlledApplication { get; }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        /// <summary>Raised with the UIApplication as sender.</summary>
        public event EventHandler<IdlingEventArgs> Idling;

        public void CreateRibbonTab(string tabName)
        {
            if (_tabs.Contains(tabName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException($"A tab named {tabName} already exists.");
            }

            _tabs.Add(tabName);
        }

        /// <summary>
        /// A second panel with the same name on one tab is added here without complaint, while
        /// Revit throws an ArgumentException for it.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!_tabs.Contains(tabName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException($"No tab named {tabName}.");
            }

            var panel = new RibbonPanel(panelName);
            _panels.Add(new KeyValuePair<string, RibbonPanel>(tabName, panel));
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) =>
            _panels.Where(p => p.Key == tabName).Select(p => p.Value).ToList();

        public void RaiseViewActivated(UIApplication sender, ViewActivatedEventArgs args) => ViewActivated?.Invoke(sender, args);

        public void RaiseIdling(UIApplication sender) => Idling?.Invoke(sender, new IdlingEventArgs());
    }

    public partial class UIApplication
    {
        public UIApplication(Application application)
        {
            Application = application;
        }

        public Application Application { get; }

        public UIDocument ActiveUIDocument { get; set; }

        /// <summary>The external applications the host has loaded.</summary>
        public IList<IExternalApplication> LoadedApplications { get; } = new List<IExternalApplication>();
    }

    public partial class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        public View ActiveView
        {
            get => Document.ActiveView;
            set => Document.ActiveView = value;
        }

        /// <summary>The clicks the user will make at the next placement prompt (model coordinates, feet).</summary>
        public IList<XYZ> PlacementPoints { get; } = new List<XYZ>();

        /// <summary>
        /// Prints the prompt, places one instance at each of PlacementPoints (each in its own transaction,
        /// as Revit does), then ends as the user ends it, with Escape: OperationCanceledException.
        /// </summary>
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
        {
            Console.WriteLine($"[Revit] Place instances of {familySymbol.Name}; press Esc to finish.");
            foreach (XYZ point in PlacementPoints.ToList())
            {
                using (var transaction = new Transaction(Document, "Place " + familySymbol.Name))
                {
                    transaction.Start();
                    Document.Create.NewFamilyInstance(point, familySymbol, null, StructuralType.NonStructural);
                    transaction.Commit();
                }
            }

            PlacementPoints.Clear();
            throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
        }
    }

    #endregion

    #region Task dialog

    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32,
    }

    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Retry = 4,
        Yes = 6,
        No = 7,
        Close = 8,
        CommandLink1 = 1001,
        CommandLink2 = 1002,
        CommandLink3 = 1003,
        CommandLink4 = 1004,
    }

    public enum TaskDialogCommandLinkId
    {
        CommandLink1 = 1001,
        CommandLink2 = 1002,
        CommandLink3 = 1003,
        CommandLink4 = 1004,
    }

    public enum TaskDialogIcon
    {
        TaskDialogIconNone = 0,
        TaskDialogIconWarning = 1,
        TaskDialogIconError = 2,
        TaskDialogIconInformation = 3,
        TaskDialogIconShield = 4,
    }

    /// <summary>
    /// Show prints the dialog's text and answers with its default: DefaultButton if set, else the first
    /// command link, else the first common button (Ok, Yes, No, Cancel, Retry, Close), else Close.
    /// </summary>
    public partial class TaskDialog : IDisposable
    {
        private readonly List<KeyValuePair<TaskDialogCommandLinkId, string>> _commandLinks = new List<KeyValuePair<TaskDialogCommandLinkId, string>>();

        public TaskDialog(string title)
        {
            Title = title;
        }

        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogResult DefaultButton { get; set; }
        public TaskDialogIcon MainIcon { get; set; }
        /// <summary>
        /// AllowCancellation and MainIcon are only stored, and Show never reads them. In Revit,
        /// AllowCancellation lets Escape or the title bar's close button dismiss the dialog with
        /// Cancel even when no Cancel button is set.
        /// </summary>
        public bool AllowCancellation { get; set; }

        public static TaskDialogResult Show(string title, string mainInstruction) =>
            new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = TaskDialogCommonButtons.Close }.Show();

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent)
        {
            _commandLinks.Add(new KeyValuePair<TaskDialogCommandLinkId, string>(id, mainContent));
        }

        public TaskDialogResult Show()
        {
            TaskDialogResult answer = GetDefaultAnswer();
            Console.WriteLine($"[TaskDialog] {Title}");
            foreach (string text in new[] { MainInstruction, MainContent }.Where(t => !string.IsNullOrEmpty(t)))
            {
                Console.WriteLine("  " + text);
            }

            foreach (KeyValuePair<TaskDialogCommandLinkId, string> link in _commandLinks)
            {
                Console.WriteLine($"  [{link.Key}] {link.Value}");
            }

            Console.WriteLine($"  -> {answer}");
            return answer;
        }

        public void Dispose()
        {
        }

        private TaskDialogResult GetDefaultAnswer()
        {
            if (DefaultButton != TaskDialogResult.None)
            {
                return DefaultButton;
            }

            if (_commandLinks.Count > 0)
            {
                return (TaskDialogResult)_commandLinks[0].Key;
            }

            var buttons = new[]
                          {
                              (TaskDialogCommonButtons.Ok, TaskDialogResult.Ok), (TaskDialogCommonButtons.Yes, TaskDialogResult.Yes),
                              (TaskDialogCommonButtons.No, TaskDialogResult.No), (TaskDialogCommonButtons.Cancel, TaskDialogResult.Cancel),
                              (TaskDialogCommonButtons.Retry, TaskDialogResult.Retry)
                          };
            return buttons.Where(b => CommonButtons.HasFlag(b.Item1)).Select(b => b.Item2).DefaultIfEmpty(TaskDialogResult.Close).First();
        }
    }

    #endregion

    #region Ribbon

    public partial class RibbonItemData
    {
        protected RibbonItemData(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public partial class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text)
            : base(name)
        {
            Text = text;
        }

        public string Text { get; set; }

        public ImageSource LargeImage { get; set; }
    }

    public partial class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
            : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }

        public string ClassName { get; set; }

        public string AvailabilityClassName { get; set; }
    }

    public partial class SplitButtonData : ButtonData
    {
        public SplitButtonData(string name, string text)
            : base(name, text)
        {
        }
    }

    public partial class ComboBoxData : RibbonItemData
    {
        public ComboBoxData(string name)
            : base(name)
        {
        }
    }

    public partial class ComboBoxMemberData : ButtonData
    {
        public ComboBoxMemberData(string name, string text)
            : base(name, text)
        {
        }
    }

    public partial class RibbonItem
    {
        internal RibbonItem(string name, string itemText)
        {
            Name = name;
            ItemText = itemText;
        }

        public string Name { get; }

        public string ItemText { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Visible { get; set; } = true;
    }

    public partial class RibbonButton : RibbonItem
    {
        internal RibbonButton(ButtonData data)
            : base(data.Name, data.Text)
        {
            LargeImage = data.LargeImage;
        }

        public ImageSource LargeImage { get; set; }
    }

    public partial class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data)
            : base(data)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            AvailabilityClassName = data.AvailabilityClassName;
        }

        public string AssemblyName { get; }

        public string ClassName { get; }

        public string AvailabilityClassName { get; set; }
    }

    /// <summary>A button that shows one of its push buttons and drops down the rest.</summary>
    public partial class SplitButton : RibbonButton
    {
        private readonly List<PushButton> _items = new List<PushButton>();

        internal SplitButton(SplitButtonData data)
            : base(data)
        {
        }

        public bool IsSynchronizedWithCurrentItem { get; set; }

        public PushButton CurrentButton { get; set; }

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            var button = new PushButton(buttonData);
            _items.Add(button);
            CurrentButton ??= button;
            return button;
        }

        public IList<RibbonItem> GetItems() => _items.Cast<RibbonItem>().ToList();
    }

    public partial class ComboBoxMember : RibbonButton
    {
        internal ComboBoxMember(ComboBoxMemberData data)
            : base(data)
        {
        }
    }

    public partial class ComboBox : RibbonItem
    {
        private readonly List<ComboBoxMember> _items = new List<ComboBoxMember>();
        private ComboBoxMember _current;

        internal ComboBox(ComboBoxData data)
            : base(data.Name, null)
        {
        }

        /// <summary>The member shown; the first one added until another is chosen.</summary>
        public ComboBoxMember Current
        {
            get => _current;
            set
            {
                if (!_items.Contains(value))
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The member is not in this combo box.");
                }

                _current = value;
            }
        }

        public ComboBoxMember AddItem(ComboBoxMemberData memberData)
        {
            var member = new ComboBoxMember(memberData);
            _items.Add(member);
            _current ??= member;
            return member;
        }

        public IList<ComboBoxMember> GetItems() => _items.ToList();
    }

    public partial class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();

        internal RibbonPanel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool Enabled { get; set; } = true;

        public bool Visible { get; set; } = true;

        /// <summary>
        /// Only push button, split button and combo box data are accepted, and pulldown, radio
        /// button group and text box data throw here, though Revit accepts them. Item names are not
        /// checked, while Revit throws an ArgumentException when the name is already used on the
        /// panel.
        /// </summary>
        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem item = itemData switch
            {
                PushButtonData push => new PushButton(push),
                SplitButtonData split => new SplitButton(split),
                ComboBoxData combo => new ComboBox(combo),
                _ => throw new Autodesk.Revit.Exceptions.ArgumentException("This kind of item cannot be added to a panel.")
            };
            _items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems() => _items.ToList();
    }

    #endregion
}
