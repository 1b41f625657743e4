/*
 * Holds a wizard's pages, tracks the current one and moves between them, raising parameterless
 * events so a window can mirror its state. PageAdd accepts a page only if its Wd.Id matches this
 * dialog's Id, and makes the first start page current. RunNext and RunBack ask the current page
 * for the next or previous PageInformation and look that page up in the collection by Id. Setting
 * ActualPage deactivates the old page and copies the new page's title, header texts, image and
 * topmost flag into the dialog properties, each of which raises its own change event. ShowWizard
 * builds a MainWindow bound to this dialog for one modal show.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LorreTro.VirtualFirewall.CommonUIItems.Wizard.Exceptions;
using LorreTro.VirtualFirewall.CommonUIItems.Wizard.Interfaces;
using LorreTro.VirtualFirewall.CommonUIItems.Wizard.Pages;

namespace LorreTro.VirtualFirewall.CommonUIItems.Wizard
{
    /// <summary>
    ///     Wizard Dialog
    /// </summary>
    public class WizardDialog : IEvents
    {
        #region Events

        /// <summary>
        /// All these events are raised through InvokeEvent with a null sender and empty arguments,
        /// so handlers must read the new state from this dialog's properties.
        /// </summary>
        public event EventHandler Initialization;
        public event EventHandler GoBack;
        public event EventHandler GoNext;
        public event EventHandler GoCancel;
        public event EventHandler BeforeShow;
        public event EventHandler AfterShow;
        public event EventHandler BeforeNext;
        public event EventHandler BeforeBack;
        public event EventHandler WindowTitleChange;
        public event EventHandler ActionNameChange;
        public event EventHandler ActionDescriptionChange;
        public event EventHandler HeaderImageChange;
        public event EventHandler AlwaysOnTopChange;
        /// <summary>
        /// Raised by the ActualPage setter after the field changes but before the page's title and
        /// header values are copied, so handlers see the new page alongside the old title and
        /// header texts.
        /// </summary>
        public event EventHandler ActualPageChange;
        /// <summary>
        /// Raised only by RunNext, when a final page reports no next page and is valid.
        /// </summary>
        public event EventHandler CloseEvent;
        public event EventHandler BackButtonTextChange;
        public event EventHandler NextButtonTextChange;
        public event EventHandler FinishButtonTextChange;
        public event EventHandler CancelButtonTextChange;

        #endregion

        #region Props

        /// <summary>
        ///     Identifier of the wizard dialog
        /// </summary>
        private readonly Guid id = Guid.NewGuid();

        /// <summary>
        /// New for each instance; PageAdd rejects any page whose Wd.Id differs from this value.
        /// </summary>
        public Guid Id
        {
            get { return id; }
        }

        /// <summary>
        ///     Pages count 
        /// </summary>
        /// <remarks>
        ///		Set Readonly property to this, 
        ///		cause of its cannot be changed directly
        /// </remarks>
        public int PagesCount
        {
            // Read from the collection on each call, so it also reflects changes made directly
            // through PagesList.
            get { return PagesList.Count; }
        }

        /// <summary>
        /// Returns the live collection; changes made directly through it bypass PageAdd's checks
        /// and leave haveStartPage untouched.
        /// </summary>
        public PageCollection PagesList
        {
            get { return pages; }
        }

        private readonly PageCollection pages = new PageCollection();

        /// <summary>
        /// Set when PageAdd accepts a page with IsStart and cleared only by PagesClear; while set,
        /// a second start page is refused.
        /// </summary>
        private bool haveStartPage;

        /// <summary>
        /// Null until PageAdd accepts a start page or ActualPage is assigned, and null again after
        /// PagesClear.
        /// </summary>
        private BasePage actualPage;

        /// <summary>
        ///     Current page
        /// </summary>
        public BasePage ActualPage
        {
            get { return actualPage; }
            // The setter reads properties of the new value, so it cannot be given null; PagesClear
            // writes the field directly for that reason.
            set
            {
                // The outgoing page is deactivated only when it differs from the incoming one, so
                // reassigning the same page leaves it active.
                if (actualPage != null && actualPage != value)
                    actualPage.PageDeactivate();
                actualPage = value;
                InvokeEvent(ActualPageChange);
                // A null or empty title, action name or description on the new page keeps the
                // previous text showing instead of clearing it.
                if (!string.IsNullOrEmpty(actualPage.WindowTitle))
                    WindowTitle = actualPage.WindowTitle;
                if (!string.IsNullOrEmpty(actualPage.ActionName))
                    ActionName = actualPage.ActionName;
                if (!string.IsNullOrEmpty(actualPage.ActionDescription))
                    ActionDescription = actualPage.ActionDescription;
                // The image is copied even when null, so a page without an image clears the header
                // image.
                HeaderImage = actualPage.HeaderImage;
                // AlwaysOnTop is assigned, and its event raised, only when the page's value
                // differs from the current one.
                if (actualPage.AlwaysOnTop != alwaysOnTop)
                    AlwaysOnTop = actualPage.AlwaysOnTop;
            }
        }

        /// <summary>
        /// Non-null only while a ShowWizard call is running: it is created before BeforeShow and
        /// set back to null after AfterShow.
        /// </summary>
        public MainWindow MainWindow
        {
            get { return mainWindow; }
        }

        private MainWindow mainWindow;

        /// <summary>
        ///     Window title
        /// </summary>
        public string WindowTitle
        {
            get { return windowTitle; }
            // Each of these setters raises its change event on every assignment, even when the
            // value does not change.
            set
            {
                windowTitle = value;
                InvokeEvent(WindowTitleChange);
            }
        }

        /// <summary>
        /// Stays in effect until a page with a non-empty WindowTitle becomes current.
        /// </summary>
        private string windowTitle = "Wizard";

        /// <summary>
        ///     Header text
        /// </summary>
        public string ActionName
        {
            get { return actionName; }
            set
            {
                actionName = value;
                InvokeEvent(ActionNameChange);
            }
        }

        private string actionName;

        /// <summary>
        ///     Header description
        /// </summary>
        public string ActionDescription
        {
            get { return actionDescription; }
            set
            {
                actionDescription = value;
                InvokeEvent(ActionDescriptionChange);
            }
        }

        private string actionDescription;

        /// <summary>
        ///     Header image
        /// </summary>
        public Image HeaderImage
        {
            get { return headerImage; }
            set
            {
                headerImage = value;
                InvokeEvent(HeaderImageChange);
            }
        }

        private Image headerImage;

        /// <summary>
        ///     Windows location before task bar
        /// </summary>
        public bool AlwaysOnTop
        {
            get { return alwaysOnTop; }
            set
            {
                alwaysOnTop = value;
                InvokeEvent(AlwaysOnTopChange);
            }
        }

        private bool alwaysOnTop;

        /// <summary>
        ///     Text of Back button
        /// </summary>
        public string BackButtonText
        {
            get { return backButtonText; }
            set
            {
                backButtonText = value;
                InvokeEvent(BackButtonTextChange);
            }
        }

        private string backButtonText = "Back";

        /// <summary>
        ///     Text of Next button
        /// </summary>
        public string NextButtonText
        {
            get { return nextButtonText; }
            set
            {
                nextButtonText = value;
                InvokeEvent(NextButtonTextChange);
            }
        }

        private string nextButtonText = "Next";

        /// <summary>
        ///     Text of Finish button
        /// </summary>
        public string FinishButtonText
        {
            get { return finishButtonText; }
            set
            {
                finishButtonText = value;
                InvokeEvent(FinishButtonTextChange);
            }
        }

        private string finishButtonText = "Finish";

        /// <summary>
        ///     Text of Cancel button
        /// </summary>
        public string CancelButtonText
        {
            get { return cancelButtonText; }
            set
            {
                cancelButtonText = value;
                InvokeEvent(CancelButtonTextChange);
            }
        }

        private string cancelButtonText = "Cancel";

        /// <summary>
        /// Unlike the button texts, this and WizardHeaderMsg raise no change event when assigned.
        /// </summary>
        public string CancelWizardMsg
        {
            get { return cancelWizardMsg; }
            set { cancelWizardMsg = value; }
        }

        private string cancelWizardMsg = "Do you want cancel this dialog?";

        public string WizardHeaderMsg
        {
            get { return wizardHeaderMsg; }
            set { wizardHeaderMsg = value; }
        }

        private string wizardHeaderMsg = "Wizard";

        #endregion

        public WizardDialog()
        {
            InvokeEvent(Initialization);
        }

        /// <summary>
        ///		Adds page to the end of the wizard
        /// </summary>
        /// <param name="page">Page for adding</param>
        public void PageAdd(BasePage page)
        {
            // Checks run in order: null, second start page, then ownership; any failure throws
            // PageInsertException carrying the page and the collection, and the page is not added.
            if (page == null)
                throw new PageInsertException(page, pages, "Page is null");
            if (page.IsStart && haveStartPage)
                throw new PageInsertException(page, pages, "There is another start page for dialog");
            if (!page.Wd.Id.Equals(id))
                throw new PageInsertException(page, pages, "Page not belong to current Wizard Dialog");
            // The first start page becomes current before it is put in the list. Example: adding A
            // (not start) then B (start) leaves ActualPage null after A and makes B current after
            // B.
            if (!haveStartPage && page.IsStart)
            {
                haveStartPage = true;
                ActualPage = page;
            }
            PagesList.Add(page);
        }

        /// <summary>
        ///     Return page by specified name
        /// </summary>
        public BasePage this[string pageName]
        {
            // SingleOrDefault returns null when no page has that Name and throws
            // InvalidOperationException when more than one does.
            get { return PagesList.SingleOrDefault(o => o.Name == pageName); }
        }

        /// <summary>
        ///     Clear the collection of pages
        /// </summary>
        public void PagesClear()
        {
            // The current page is deactivated after the list is emptied, and ActualPageChange is
            // not raised because the field is written directly.
            PagesList.Clear();
            haveStartPage = false;
            if (actualPage != null)
                actualPage.PageDeactivate();
            actualPage = null;
        }

        /// <summary>
        ///     Insert page in the specified position
        /// </summary>
        public void PageInsert(int index, BasePage item)
        {
            // Goes straight to the collection, without PageAdd's null, start-page and ownership
            // checks, and never makes the inserted page current.
            PagesList.Insert(index, item);
        }

        /// <summary>
        ///     Remove specified element
        /// </summary>
        public bool PageRemove(BasePage item)
        {
            // Removing the current page does not change ActualPage, which keeps referring to the
            // removed page.
            return PagesList.Remove(item);
        }

        /// <summary>
        ///     Remove specified element
        /// </summary>
        public bool PageRemove(Guid key)
        {
            return PagesList.Remove(key);
        }

        /// <summary>
        ///     Remove specified element
        /// </summary>
        public void PageRemoveAt(int index)
        {
            PagesList.RemoveAt(index);
        }

        /// <summary>
        ///     Determining what the collection contained in the element
        /// </summary>
        public bool PagesContains(BasePage item)
        {
            return PagesList.Contains(item);
        }

        /// <summary>
        ///     Determining what the collection contained in the element
        /// </summary>
        public bool PagesContains(Guid key)
        {
            return PagesList.Contains(key);
        }

        /// <summary>
        /// BeforeBack and GoBack fire before any check, so they are raised even when nothing moves.
        /// Returns false when there is no current page or it reports no previous page; otherwise
        /// the reported page becomes current and true is returned.
        /// </summary>
        public bool RunBack()
        {
            InvokeEvent(BeforeBack);
            InvokeEvent(GoBack);

            // If there is no page, then you can not step back
            if (ActualPage == null)
                return false;
            PageInformation pi = ActualPage.RunBack();
            if (pi == null)
                return false;
            // An Id that was never added throws rather than returning false. Unlike RunNext, going
            // back calls neither WorkBeforeShow nor OnAfterShow on the page that becomes current.
            if (PagesList.Contains(pi.Id))
                ActualPage = PagesList[pi.Id];
            else
                throw new PageNotFoundException(pi, PagesList, "Back page not found in list of added pages");
            return true;
        }

        /// <summary>
        /// Returns true only when it moved to another page; the current page must pass IsValid
        /// before it is asked for its successor.
        /// </summary>
        public bool RunNext()
        {
            InvokeEvent(BeforeNext);
            InvokeEvent(GoNext);

            // If there is no page, then you can not proceed
            if (ActualPage == null)
                return false;

            // Pages Validation
            if (!ActualPage.IsValid())
                return false;

            PageInformation pi = ActualPage.RunNext();
            // A null successor means no move: if the page is final and valid, CloseEvent is
            // raised, yet false is still returned.
            if (pi == null)
            {
                if (ActualPage.IsFinal && ActualPage.IsValid())
                    InvokeEvent(CloseEvent);
                return false;
            }
            if (PagesList.Contains(pi.Id))
            {
                // Order matters: WorkBeforeShow runs on the target while the old page is still
                // current, the setter then deactivates the old page and raises the change events,
                // and OnAfterShow runs last.
                BasePage page = PagesList[pi.Id];
                page.WorkBeforeShow();
                ActualPage = page;
                page.OnAfterShow();
            }
            else
                throw new PageNotFoundException(pi, PagesList, "Next page not found in list of added pages");
            return true;
        }

        /// <summary>
        /// Blocks until the modal window closes and returns its DialogResult; BeforeShow is raised
        /// after the window is built but before it is shown, and AfterShow after it closes.
        /// </summary>
        public DialogResult ShowWizard()
        {
            mainWindow = new MainWindow(this);
            InvokeEvent(BeforeShow);
            DialogResult res = mainWindow.ShowDialog();
            InvokeEvent(AfterShow);
            mainWindow = null;
            return res;
        }

        /// <summary>
        /// Same sequence as the parameterless overload, with the window shown modally over owner.
        /// </summary>
        public DialogResult ShowWizard(IWin32Window owner)
        {
            mainWindow = new MainWindow(this);
            InvokeEvent(BeforeShow);
            DialogResult res = mainWindow.ShowDialog(owner);
            InvokeEvent(AfterShow);
            mainWindow = null;
            return res;
        }

        /// <summary>
        /// Walks backward from the current page along the chain each page's RunBack reports,
        /// calling WorkCancel on every earlier page but not on the current one; ActualPage is left
        /// unchanged. Example: with A, B, C and C current, B.WorkCancel then A.WorkCancel run, and
        /// if B returns false the result is false. With no current page it returns true.
        /// </summary>
        public bool WorkCancel()
        {
            InvokeEvent(GoCancel);
            if (ActualPage == null)
                return true;
            BasePage workPage = ActualPage;
            bool res = true;
            PageInformation pi;
            while ((pi = workPage.RunBack()) != null)
            {
                workPage = PagesList[pi.Id];
                // WorkCancel is called before the && so an earlier false never skips later pages;
                // the result is true only if every call returned true.
                res = workPage.WorkCancel() && res;
            }
            return res;
        }

        /// <summary>
        /// Does nothing when the event has no subscribers; otherwise handlers receive a null sender
        /// and EventArgs.Empty.
        /// </summary>
        public static void InvokeEvent(EventHandler eh)
        {
            if (eh != null)
                eh(null, EventArgs.Empty);
        }

        /// <summary>
        /// Assigns text to the control's Text property; a null cnt throws NullReferenceException.
        /// </summary>
        public static void SetControlText(string text, Control cnt)
        {
            cnt.Text = text;
        }
    }
}
