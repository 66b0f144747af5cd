/*
 * InputField subclass that calls the optional onSubmit callback after the normal submit handling;
 * ChatView hooks it up to send messages.
 */
namespace UI.Social.Chat
{
    using System;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class Input : InputField
    {
        public Action onSubmit;

        public override void OnSubmit(BaseEventData eventData)
        {
            base.OnSubmit(eventData);
            if (this.onSubmit != null)
            {
                this.onSubmit();
            }
        }
    }
}
