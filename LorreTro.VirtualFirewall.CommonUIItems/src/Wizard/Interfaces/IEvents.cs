/*
 * Declares the events a wizard raises: initialization, moving back, next or cancel, before and
 * after showing, before a move, and changes to window title, action name, description, header
 * image and always-on-top state.
 */
using System;

namespace LorreTro.VirtualFirewall.CommonUIItems.Wizard.Interfaces
{
    public interface IEvents
    {
        event EventHandler Initialization;
        event EventHandler GoBack;
        event EventHandler GoNext;
        event EventHandler GoCancel;
        event EventHandler BeforeShow;
        event EventHandler AfterShow;
        event EventHandler BeforeNext;
        event EventHandler BeforeBack;
        event EventHandler WindowTitleChange;
        event EventHandler ActionNameChange;
        event EventHandler ActionDescriptionChange;
        event EventHandler HeaderImageChange;
        event EventHandler AlwaysOnTopChange;
    }
}
