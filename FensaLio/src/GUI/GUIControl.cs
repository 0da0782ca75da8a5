/*
 * A tree of on-screen controls, each with a position relative to its parent, a size, visible and
 * disabled flags and an ordered child list. ScreenPosition adds positions up the parent chain,
 * GetMouseOver searches children before the control itself to find what lies under a screen point,
 * and Draw and Update recurse into children. AddControl and RemoveControl keep each child's Parent
 * and its parent's list in step, and the internal Fire methods raise the handler delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio.GUI
{
    public class GUIControl
    {
        /// <summary>
        /// Handlers receive the control that raised the event; every Fire method below passes null
        /// for the args.
        /// </summary>
        public delegate void GUIEventHandler(GUIControl sender, EventArgs GUIEventArgs);

        public GUIEventHandler OnMouseOver;
        public GUIEventHandler OnMouseOff;
        public GUIEventHandler OnMouseLeftDown;
        public GUIEventHandler OnMouseLeftUp;
        public GUIEventHandler OnMouseRightDown;
        public GUIEventHandler OnMouseRightUp;

        public ITile Cursor { get; set; }

        public Vector2 Position { get; set; }
        public Vector2 ContentPosition { get; set; }
        public Vector2 Size { get; set; }

        private bool m_disabled;
        /// <summary>
        /// Setting this pushes the same value to every descendant, overwriting each child's own
        /// value, so enabling a parent also re-enables all of its children.
        /// </summary>
        public bool Disabled
        {
            get
            {
                return m_disabled;
            }

            set
            {
                // a child is only == disabled if the parent
                // (or if the parents parent == disabled)
                // so if we're setting a value, that means the parent is changing
                // and if the parent goes from enabled to disabled, the child must
                // go along
                foreach (GUIControl control in m_childControls)
                    control.Disabled = value;

                m_disabled = value;
            }
        }

        /// <summary>
        /// For example, a child at (5,5) inside a parent at (10,20) whose own parent is null lands
        /// at (15,25).
        /// </summary>
        public Vector2 ScreenPosition
        {
            get
            {
                if (this.Parent != null)
                    return this.Position + this.Parent.ScreenPosition;
                else
                    return this.Position;
            }
        }

        public GUIControl Parent { get; private set; }
        public bool MousePassThrough { get; set; }

        public bool Visible { get; set; }

        private List<GUIControl> m_childControls = new List<GUIControl>();

        public GUIControl()
        {
            this.MousePassThrough = false;
            this.Visible = true;
            // This walks m_childControls, which already exists because field initializers run
            // before the constructor body.
            this.Disabled = false;
        }

        /// <summary>
        /// Adding a control to its current parent does nothing, so the list never holds it twice; a
        /// control owned by another parent must be removed from it first.
        /// </summary>
        public void AddControl(GUIControl control)
        {
            // no use adding control that already exists in the child collection
            if (control.Parent == this)
                return;

            if (control.Parent != null)
                throw new InvalidOperationException("Can't add a child control that already has a parent.");

            control.Parent = this;
            this.m_childControls.Add(control);
        }

        public void RemoveControl(GUIControl control)
        {
            if (control.Parent != this)
                throw new InvalidOperationException("Can't remove a control that is not a child of this control.");

            control.Parent = null;
            this.m_childControls.Remove(control);
        }

        /// <summary>
        /// Needs a Parent; for a 100x50 parent and a 40x10 control the position becomes (30,20),
        /// relative to the parent.
        /// </summary>
        public void CenterInParent()
        {
            Position = (Parent.Size - Size) / 2;
        }

        public void CenterInParentX()
        {
            Position = new Vector2((Parent.Size.X - Size.X) / 2, Position.Y);
        }

        public void CenterInParentY()
        {
            Position = new Vector2(Position.X, (Parent.Size.Y - Size.Y) / 2);
        }

        /// <summary>
        /// Children are asked first, in the order they were added, and the first non-null answer
        /// wins where they overlap; a disabled or hidden control hides its whole subtree.
        /// </summary>
        public GUIControl GetMouseOver(int screenX, int screenY)
        {
            if (Disabled || !Visible)
                return null;

            foreach (GUIControl c in m_childControls)
            {
                GUIControl gc = c.GetMouseOver(screenX, screenY);
                if (gc != null)
                {
                    return gc;
                }
            }

            // A pass-through control lets its children be hit but is never returned itself.
            if (this.MousePassThrough)
                return null;

            // Values are truncated to ints, and Contains includes the left and top edges but not
            // the right and bottom, so a 10-wide control at X=0 covers X 0 to 9.
            Rectangle r = new Rectangle((int)ScreenPosition.X, (int)ScreenPosition.Y, (int)Size.X, (int)Size.Y);

            if (r.Contains(screenX, screenY))
            {
                return this;
            }

            return null;
        }

        /// <summary>
        /// Only visibility is checked, so disabled controls still draw; subclasses draw themselves
        /// before calling this, putting children on top.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch)
        {
            if (!Visible)
                return;

            foreach (GUIControl control in m_childControls)
            {
                control.Draw(spriteBatch);
            }
        }

        public virtual void Update(float deltaTime)
        {
            if (Disabled || !Visible)
                return;

            foreach (GUIControl control in m_childControls)
            {
                control.Update(deltaTime);
            }
        }

        #region event firers

        internal virtual void FireMouseOver()
        {
            if (this.OnMouseOver != null)
                this.OnMouseOver(this, null);
        }

        internal virtual void FireMouseOff()
        {
            if (this.OnMouseOff != null)
                this.OnMouseOff(this, null);
        }

        internal virtual void FireMouseLeftDown()
        {
            if (this.OnMouseLeftDown != null)
                this.OnMouseLeftDown(this, null);
        }

        internal virtual void FireMouseLeftUp()
        {
            if (this.OnMouseLeftUp != null)
                this.OnMouseLeftUp(this, null);
        }

        internal virtual void FireMouseRightDown()
        {
            if (this.OnMouseRightDown != null)
                this.OnMouseRightDown(this, null);
        }

        internal virtual void FireMouseRightUp()
        {
            if (this.OnMouseRightUp != null)
                this.OnMouseRightUp(this, null);
        }

        #endregion

        /// <summary>
        /// Just sets all the children's parent to null, which should (in theory) remove them from the reference tree, eventually
        /// GC'ing them after the user also clears their reference.
        /// </summary>
        public void RemoveAllChildren()
        {
            foreach (GUIControl child in this.m_childControls)
                child.Parent = null;

            this.m_childControls.Clear();
        }
    }
}
