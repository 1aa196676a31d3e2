// Stand-in for Unity's Transform and RectTransform on a plain layout: every rect is centred on its
// position, a child sits at its parent's position plus its local position times the parent's
// scale, turned by the parent's rotation (about z for the UI's upright tiles, about the vertical
// axis y for the board's).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return parentTransform; }
        }

        public Transform root
        {
            get { return parentTransform == null ? this : parentTransform.root; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetAsLastSibling()
        {
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
                parentTransform.children.Add(this);
            }
        }

        public Quaternion localRotation
        {
            get { return new Quaternion(localEulerAngles); }
            set { localEulerAngles = value.euler; }
        }

        internal float yaw
        {
            get { return localEulerAngles.y + (parentTransform == null ? 0 : parentTransform.yaw); }
        }

        internal float roll
        {
            get { return localEulerAngles.z + (parentTransform == null ? 0 : parentTransform.roll); }
        }

        public Vector3 lossyScale
        {
            get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get
            {
                if (parentTransform == null)
                {
                    return localPosition;
                }
                return parentTransform.position + Turn(Vector3.Scale(parentTransform.lossyScale, localPosition), parentTransform.yaw, parentTransform.roll);
            }
            set
            {
                localPosition = Local(value);
            }
        }

        internal Vector3 Local(Vector3 world)
        {
            if (parentTransform == null)
            {
                return world;
            }
            Vector3 turned = Turn(Turn(world - parentTransform.position, -parentTransform.yaw, 0), 0, -parentTransform.roll);
            return Divide(turned, parentTransform.lossyScale);
        }

        // A flat scale (the UI's z of 0) leaves that axis at 0.
        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        }

        // A turn about z (+90 takes +x to +y), then about the vertical axis (+90 takes +z to +x).
        internal static Vector3 Turn(Vector3 v, float yawDegrees, float rollDegrees)
        {
            double r = rollDegrees * Math.PI / 180;
            float c = (float)Math.Cos(r), s = (float)Math.Sin(r);
            v = new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
            r = yawDegrees * Math.PI / 180;
            c = (float)Math.Cos(r);
            s = (float)Math.Sin(r);
            return new Vector3(v.x * c + v.z * s, v.y, -v.x * s + v.z * c);
        }

        // Keeps the object where it is on screen, with the same size.
        public void SetParent(Transform newParent)
        {
            Vector3 world = position;
            Vector3 scale = lossyScale;
            float worldYaw = yaw, worldRoll = roll;
            AttachTo(newParent);
            localPosition = Local(world);
            localEulerAngles.y = worldYaw - (newParent == null ? 0 : newParent.yaw);
            localEulerAngles.z = worldRoll - (newParent == null ? 0 : newParent.roll);
            localScale = Divide(scale, newParent == null ? Vector3.one : newParent.lossyScale);
        }

        internal void AttachTo(Transform newParent)
        {
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            else
            {
                Engine.roots.Remove(gameObject);
            }
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
            else
            {
                Engine.roots.Add(gameObject);
            }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        // The rect in pixels: its centre, its size scaled up the chain, turned with it.
        internal bool Contains(Vector2 point)
        {
            Vector3 local = Turn((Vector3)point - position, 0, -roll);
            Vector3 scale = lossyScale;
            return Math.Abs(local.x) <= Math.Abs(sizeDelta.x * scale.x) / 2
                && Math.Abs(local.y) <= Math.Abs(sizeDelta.y * scale.y) / 2;
        }
    }
}
