/*
 * Lets derived classes notify subscribers through the public OnUpdate delegate. Both Update
 * overloads call it only when a handler is attached, and they pass the instance itself as sender.
 */
using System;

namespace FensaLio
{
    public class Observable
    {
        public delegate void OnUpdateHandler(Observable sender, EventArgs eventArgs);
        public OnUpdateHandler OnUpdate;

        protected void Update()
        {
            if (OnUpdate != null)
                OnUpdate(this, new EventArgs());
        }
        protected void Update(EventArgs args)
        {
            if (OnUpdate != null)
                OnUpdate(this, args);
        }
    }
}
