using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LorreTro.VirtualFirewall.CommonUIItems.Wizard.Interfaces;

namespace LorreTro.VirtualFirewall.CommonUIItems.Wizard.Pages
{
    /// <summary>
    ///     Class describe base page of ControlWizard Package
    /// </summary>
    public class BasePage : UserControl,
                            IEvents
    {
        #region Constructors

        /// <summary>
        ///     Constructor for Base Page
        /// </summary>
        public BasePage()
        {
            // The parameterless constructor leaves wd and information null, so anything reading
            // Information gets null until the page is built through another constructor.
            InitializeComponent();
        }

        /// <summary>
        ///     Constructor for Base Page
        /// </summary>
        /// <param name="wd">Wizard Dialog Form</param>
        public BasePage(WizardDialog wd)
        {
            this.wd = wd;
            // Each page gets a fresh Guid, so two pages with the same name still have distinct
            // PageInformation values.
            information = new PageInformation(Guid.NewGuid(), string.Empty);
            InitializeComponent();
        }

        /// <summary>
        ///     Constructor for Base Page
        /// </summary>
        /// <param name="wd">Wizard Dialog Form</param>
        /// <param name="name">Wizard page name</param>
        public BasePage(WizardDialog wd, string name)
        {
            this.wd = wd;
            information = new PageInformation(Guid.NewGuid(), name);
            InitializeComponent();
        }

        /// <summary>
        ///     Constructor for Base Page
        /// </summary>
        /// <param name="wd">Wizard Dialog Form</param>
        /// <param name="name">Wizard page name</param>
        /// <param name="dialogButtons">Enable/Disable dialog explicit</param>
        public BasePage(WizardDialog wd, string name, WindowButtons dialogButtons)
        {
            this.wd = wd;
            information = new PageInformation(Guid.NewGuid(), name);
            // DialogButtons is set before InitializeComponent, so the designer code runs with the
            // chosen buttons already in place rather than the Cancel default.
            DialogButtons = dialogButtons;
            InitializeComponent();
        }

        #endregion

        #region Properties

        #region Action Name

        /// <summary>
        ///     Header action name
        /// </summary>
        private string actionName;

        /// <summary>
        ///     Get/Set Header action name
        /// </summary>
        [Category("Base Page Attribute"), Description("Get/Set Header action name")]
        public string ActionName
        {
            get
            {
                return actionName;
            }
            set
            {
                actionName = value;
                // The change event fires on every assignment, even when the new value equals the
                // old one.
                WizardDialog.InvokeEvent(ActionNameChange);
            }
        }

        #endregion

        #region Action Description

        /// <summary>
        ///     Header description text
        /// </summary>
        private string actionDescription;

        /// <summary>
        ///     Get/Set Header description text
        /// </summary>
        [Category("Base Page Attribute"), Description("Get/Set Header description text")]
        public string ActionDescription
        {
            get
            {
                return actionDescription;
            }
            set
            {
                actionDescription = value;
                WizardDialog.InvokeEvent(ActionDescriptionChange);
            }
        }

        #endregion

        #region OnTop

        /// <summary>
        ///     Window always on top flag
        /// </summary>
        private bool alwaysOnTop;

        /// <summary>
        ///     Get/Set Window always on top
        /// </summary>
        [Category("Base Page Attribute"), Description("Get/Set Window always on top")]
        public bool AlwaysOnTop
        {
            get
            {
                return alwaysOnTop;
            }
            set
            {
                alwaysOnTop = value;
                WizardDialog.InvokeEvent(AlwaysOnTopChange);
            }
        }

        #endregion

        #region Back pages

        /// <summary>
        ///     Collection of pages that we can visit from this page
        /// </summary>
        private PageInformationCollection backPages;

        /// <summary>
        ///     Get collection of back pages
        /// </summary>
        [Category("Base Page Attribute"), Description("Get collection of back pages")]
        public PageInformationCollection BackPages
        {
            get
            {
                return backPages;
            }
        }

        #endregion

        #region Dialog buttons

        /// <summary>
        ///     Get/Set whitch dialog buttons are enabled
        /// </summary>
        [Category("Base Page Attribute"), Description("Get/Set whitch dialog buttons are enabled")]
        public WindowButtons DialogButtons { get; set; } = WindowButtons.Cancel;

        #endregion

        #region Header Image

        /// <summary>
        ///     Header image
        /// </summary>
        private Image headerImage;

        /// <summary>
        ///     Get/Set Header image with size
        /// </summary>
        [Category("Base Page Attribute"), Description("Get/Set Header image with size")]
        public Image HeaderImage
        {
            get
            {
                return headerImage;
            }
            set
            {
                headerImage = value;
                WizardDialog.InvokeEvent(HeaderImageChange);
            }
        }

        #endregion

        #region Information

        /// <summary>
        ///     Get/Set Name from constructor
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Readonly and set only in the constructors, so a page keeps the same identity for its
        /// whole life.
        /// </summary>
        private readonly PageInformation information;

        /// <summary>
        ///     Get page information
        /// </summary>
        [Category("Base Page Attribute"), Description("Get page information")]
        public PageInformation Information
        {
            get
            {
                return information;
            }
        }

        #endregion

        #region Is final information

        /// <summary>
        ///     Is this last page information
        /// </summary>
        private bool isFinal;

        /// <summary>
        ///     Get Is Final information
        /// </summary>
        [Category("Base Page Attribute"), Description("Get Is Final information")]
        public bool IsFinal
        {
            get
            {
                return isFinal;
            }
        }

        #endregion

        #region Is start information

        /// <summary>
        ///     Is this start page information
        /// </summary>
        private bool isStart;

        /// <summary>
        ///     Get Is Start information
        /// </summary>
        [Category("Base Page Attribute"), Description("Get Is Start information")]
        public bool IsStart
        {
            get
            {
                return isStart;
            }
        }

        #endregion

        #region Next pages

        /// <summary>
        ///     Collection of pages that we can visit from this page
        /// </summary>
        private PageInformationCollection nextPages;

        /// <summary>
        ///     Get collection of next pagex
        /// </summary>
        [Category("Base Page Attribute"), Description("Get collection of next pagex")]
        public PageInformationCollection NextPages
        {
            get
            {
                return nextPages;
            }
        }

        #endregion

        #region Was Init

        /// <summary>
        ///     Flag describe Initialize() method was called
        /// </summary>
        private bool wasInit;

        /// <summary>
        ///     Get true if page was initialized
        /// </summary>
        [Category("Base Page Attribute"), Description("Get true if page was initialized")]
        public bool WasInit
        {
            get
            {
                return wasInit;
            }
        }

        #endregion

        #region Wizard Dialog

        /// <summary>
        ///     Parent WizardDialog Form where page is contained
        /// </summary>
        protected readonly WizardDialog wd;

        /// <summary>
        ///     Get WizardDialog property
        /// </summary>
        [Category("Base Page Attribute"), Description("Get WizardDialog property")]
        public WizardDialog Wd
        {
            get
            {
                return wd;
            }
        }

        #endregion

        #region Window title

        /// <summary>
        ///     Window title text
        /// </summary>
        private string windowTitle;

        /// <summary>
        ///     Get/Set Window Title
        /// </summary>
        [Category("Base Page Attribute"), Description("Get/Set Window Title")]
        public string WindowTitle
        {
            get
            {
                return windowTitle;
            }
            set
            {
                windowTitle = value;
                WizardDialog.InvokeEvent(WindowTitleChange);
            }
        }

        #endregion

        #region Collection Property

        /// <summary>
        /// Reading an unknown key throws KeyNotFoundException rather than returning null, so
        /// callers must read only names the page has stored.
        /// </summary>
        public object this[string propName]
        {
            get
            {
                return collectionProperties[propName];
            }

            // Only the page itself and derived pages can store values; other code can read them
            // through the indexer.
            protected set
            {
                collectionProperties[propName] = value;
            }
        }

        /// <summary>
        /// Keys are compared case-sensitively, so the writer and the reader must spell a property
        /// name the same way.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, object> collectionProperties = new System.Collections.Generic.Dictionary<string, object>();

        #endregion
        #endregion

        #region IEvents Members

        #region Event Registration

        #region Initialization

        public event EventHandler Initialization;

        #endregion

        #region GoBack

        public event EventHandler GoBack;

        #endregion

        #region GoNext

        public event EventHandler GoNext;

        #endregion

        #region GoCancel

        public event EventHandler GoCancel;

        #endregion

        #region BeforeShow

        public event EventHandler BeforeShow;

        #endregion

        #region OnAfterShow

        public event EventHandler AfterShow;

        #endregion

        #region BeforeNext

        public event EventHandler BeforeNext;

        #endregion

        #region BeforeBack

        public event EventHandler BeforeBack;

        #endregion

        #region WindowTitleChange

        public event EventHandler WindowTitleChange;

        #endregion

        #region ActionNameChange

        public event EventHandler ActionNameChange;

        #endregion

        #region ActionDescriptionChange

        public event EventHandler ActionDescriptionChange;

        #endregion

        #region HeaderImageChange

        public event EventHandler HeaderImageChange;

        #endregion

        #region AlwaysOnTopChange

        public event EventHandler AlwaysOnTopChange;

        #endregion

        #endregion

        #endregion

        #region Methods

        #region Initialization

        /// <summary>
        ///     Initialize with pointers to before and after page
        /// </summary>
        /// <param name="backPage">Page before</param>
        /// <param name="nextPage">Page after</param>
        /// <returns>True if successfulle</returns>
        public virtual bool Initialize(BasePage backPage, BasePage nextPage)
        {
            // A null page becomes null information here, which the next overload reads as no link
            // in that direction.
            return Initialize(backPage?.Information, nextPage?.Information);
        }

        /// <summary>
        ///     Initialize with pointers to before and after WIZARD page
        /// </summary>
        /// <param name="backPage">Page before</param>
        /// <param name="nextPage">Page after</param>
        /// <returns>True if successfulle</returns>
        public virtual bool Initialize(PageInformation backPage, PageInformation nextPage)
        {
            // Initialization fires before the links are built, so a handler cannot yet see
            // BackPages, NextPages, IsStart or IsFinal for this call.
            WizardDialog.InvokeEvent(Initialization);
            wasInit = true;
            // Each call replaces the collections, so calling Initialize again drops the links set
            // by an earlier call.
            backPages = new PageInformationCollection();
            if (backPage != null)
            {
                BackPages.Add(backPage);
            }

            nextPages = new PageInformationCollection();
            if (nextPage != null)
            {
                NextPages.Add(nextPage);
            }

            // A page with no next page is final and one with no back page is start; a page linked
            // on neither side is both.
            if (nextPage == null)
            {
                // isFinal and isStart are only ever set to true, so a second Initialize with real
                // links does not clear a flag left by an earlier call.
                isFinal = true;
            }

            if (backPage == null)
            {
                isStart = true;
            }

            return true;
        }

        /// <summary>
        ///     Initialize with pointers to before and after some WIZARD pages
        /// </summary>
        /// <param name="pagesBack">Page before</param>
        /// <param name="pagesNext">Page after</param>
        /// <returns>True if successfulle</returns>
        public virtual bool Initialize(PageCollection pagesBack, PageCollection pagesNext)
        {
            PageInformationCollection back = new PageInformationCollection();
            PageInformationCollection next = new PageInformationCollection();

            if (pagesBack != null)
            {
                // Every item is cast to BasePage, so the collections must hold only pages.
                foreach (BasePage page in pagesBack)
                {
                    back.Add(page.Information);
                }
            }

            if (pagesNext != null)
            {
                foreach (BasePage page in pagesNext)
                {
                    next.Add(page.Information);
                }
            }

            // Empty collections are passed on rather than null, so BackPages and NextPages are
            // never null after this overload.
            return Initialize(back, next);
        }

        /// <summary>
        ///     Initialize with collection of pages
        /// </summary>
        /// <param name="backPage">Page before</param>
        /// <param name="nextPage">Page after</param>
        /// <returns>True if successfulle</returns>
        public virtual bool Initialize(PageInformationCollection backPage, PageInformationCollection nextPage)
        {
            WizardDialog.InvokeEvent(Initialization);
            wasInit = true;
            // The caller's collections are stored as given, not copied, so later changes to them
            // also change this page's links; null is stored as null.
            backPages = backPage;
            nextPages = nextPage;

            // A null or empty collection both count as no link, so an empty collection marks the
            // page as start or final.
            if (backPage == null || backPage.Count == 0)
            {
                isStart = true;
            }

            if (nextPage == null || nextPage.Count == 0)
            {
                isFinal = true;
            }

            return true;
        }

        #endregion

        /// <summary>
        ///     Action performed before hide page where back button was clicked
        /// </summary>
        public virtual void PageDeactivate()
        {
        }

        #region RunBack/Next

        /// <summary>
        ///     Action performed when wd wants to go Back
        /// </summary>
        /// <returns>Page information where we wants to go</returns>
        public virtual PageInformation RunBack()
        {
            // GoBack fires before the OnBeforeBack check, so its handlers run even when the move
            // is refused.
            WizardDialog.InvokeEvent(GoBack);
            if (!OnBeforeBack())
            {
                // A null result means stay on this page, both when OnBeforeBack refuses and when
                // there is no single target.
                return null;
            }

            // Only one back page gives a target; with none or several the result is null. If
            // Initialize was never called, backPages is null and this throws.
            if (backPages.Count == 1)
            {
                return backPages[0];
            }

            return null;
        }

        /// <summary>
        ///     Action performed when wd wants to go next
        /// </summary>
        /// <returns>Page information where we wants to go</returns>
        public virtual PageInformation RunNext()
        {
            // GoNext fires before the OnBeforeNext check, so its handlers run even when the move
            // is refused.
            WizardDialog.InvokeEvent(GoNext);
            if (!OnBeforeNext())
            {
                return null;
            }

            // Only one next page gives a target; with none or several the result is null. If
            // Initialize was never called, nextPages is null and this throws.
            if (nextPages.Count == 1)
            {
                return nextPages[0];
            }

            return null;
        }

        #endregion

        #region Actions

        /// <summary>
        ///     Action performed before wd show page
        /// </summary>
        /// <returns>True if success</returns>
        public virtual bool WorkBeforeShow()
        {
            WizardDialog.InvokeEvent(BeforeShow);
            return true;
        }

        /// <summary>
        ///     Action performed after wd show page
        /// </summary>
        /// <returns>True if success</returns>
        public virtual bool OnAfterShow()
        {
            WizardDialog.InvokeEvent(AfterShow);
            return true;
        }

        /// <summary>
        ///     Action performed before wd go to next page
        /// </summary>
        /// <returns>True if success</returns>
        public virtual bool OnBeforeNext()
        {
            // Derived pages that override this should return false to keep the wizard on this
            // page.
            WizardDialog.InvokeEvent(BeforeNext);
            return true;
        }

        /// <summary>
        ///     Action performed before wd go to back page
        /// </summary>
        /// <returns>True if success</returns>
        public virtual bool OnBeforeBack()
        {
            WizardDialog.InvokeEvent(BeforeBack);
            return true;
        }

        /// <summary>
        ///     Action performed before closed windows
        /// </summary>
        /// <returns>True if success</returns>
        public virtual bool WorkCancel()
        {
            WizardDialog.InvokeEvent(GoCancel);
            return true;
        }

        /// <summary>
        ///     Validation information in page
        /// </summary>
        /// <returns>True if success</returns>
        public virtual bool IsValid()
        {
            return true;
        }

        #endregion

        #region To String

        /// <summary>
        ///     Gets the page information
        /// </summary>
        /// <returns>The page information</returns>
        public override string ToString()
        {
            return information?.ToString() ?? base.ToString();
        }

        #endregion
        #endregion

        #region User controls Methods

        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // BasePage
            // 
            Name = "BasePage";
            ResumeLayout(false);
        }

        #endregion
    }
}
