/*
 * Renders a VM state change notification as an email. The subject names the VM and the action. The
 * body lists the event time, a VM summary, the current state and the statuses. Previous and
 * previous-stable details are appended only when they are known.
 */
using System;
using System.Linq;
using System.Net.Mail;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization;

namespace LorreTro.Manager.Interfaces
{
    public class VmStateChangedNotificationView
    {
        /// <summary>
        /// Builds the message but does not send it. The subject is prefixed with the product's
        /// notification prefix.
        /// </summary>
        public MailMessage Render(VmStateChangedNotification model)
        {
            // Only VM is checked. The exception names the model parameter because VM is a property
            // of it.
            if(model.VM == null) throw new ArgumentNullException(nameof(model), "VM Info should be not null");
            
            // Statuses are joined with ", ", so an empty status list leaves nothing after
            // "Statuses:".
            MailMessage message = new MailMessage
            {
                Subject = $"{ProductInfo.GetEmailNotificationPrefix()} VM '{model.VM.VmName}' {model.ActionDescription}",
                Body = $"Event time: {model.EventTime}\n" + 
                       $"{model.VM.GetVmInformation()} {model.ActionDescription}\n" + 
                       "\n" + 
                       "Technical information:\n" +
                       "\n" +
                       $"State: {model.VM.State}\n" +
                       $"Statuses:{ string.Join(", ", model.VM.Statuses.Select(x => x.ToString()))}\n"
            };

            // Appended only when the previous state is not unknown and its status list exists.
            // Otherwise this section is left out of the body.
            if(!model.VM.PreviousState.IsUnknown() && model.VM.PreviousStatuses != null)
            {
                message.Body += $"Previous State: {model.VM.PreviousState}\n" +
                                $"Previous Statuses: { string.Join(", ", model.VM.PreviousStatuses.Select(x => x.ToString()))}\n";
            }

            // Uses the same rule for the last stable state. It can be present even when the
            // previous-state block above was skipped.
            if(!model.VM.PreviousStableState.IsUnknown() && model.VM.PreviousStableStatuses != null)
            {
                message.Body += $"Previous Stable State: {model.VM.PreviousStableState}\n" + 
                                $"Previous Stable Statuses: { string.Join(", ", model.VM.PreviousStableStatuses.Select(x => x.ToString()))}\n";
            }

            return message;
        }
    }
}
