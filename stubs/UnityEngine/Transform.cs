// Stand-in for the engine's Transform: parent/children with local position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform mParent;
		internal readonly List<Transform> mChildren = new List<Transform>();
		Vector3 mLocalPosition = Vector3.zero;
		Quaternion mLocalRotation = Quaternion.identity;
		Vector3 mLocalScale = Vector3.one;

		public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }
		public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; } }
		public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }
		public Vector3 localEulerAngles { get { return mLocalRotation.eulerAngles; } set { mLocalRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
			set { mLocalPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
			set { mLocalRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		/// <summary>World scale as the product of the local scales up the chain.</summary>
		public Vector3 lossyScale { get { return mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		/// <summary>Re-parents keeping the world position, rotation and scale, as the engine's parent setter does.</summary>
		public Transform parent { get { return mParent; } set { SetParent(value, true); } }

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == mParent) return;
			for (Transform t = newParent; t != null; t = t.mParent)
			{
				if (t == this)
				{
					Debug.LogError("Cannot make " + name + " a child of its own descendant");
					return;
				}
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			if (mParent != null) mParent.mChildren.Remove(this);
			mParent = newParent;
			if (newParent != null) newParent.mChildren.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = newParent != null ? newParent.lossyScale : Vector3.one;
				// World scale is kept by dividing axis by axis by the parent's lossyScale, which
				// in this stub ignores rotation. Unity works from the full world matrix, so under
				// a rotated parent with unequal axis scales the two can give different local
				// scales.
				mLocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			EnginePlayer.RefreshTree(gameObject);
		}

		static float Div(float a, float b) { return Math.Abs(b) < 1e-12f ? a : a / b; }

		public Transform root { get { Transform t = this; while (t.mParent != null) t = t.mParent; return t; } }
		public int GetChildCount() { return mChildren.Count; }
		public Transform GetChild(int index) { return mChildren[index]; }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = mLocalPosition + mLocalRotation * Vector3.Scale(mLocalScale, p);
			return mParent == null ? local : mParent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 inParent = mParent == null ? p : mParent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(mLocalRotation) * (inParent - mLocalPosition);
			return new Vector3(Div(v.x, mLocalScale.x), Div(v.y, mLocalScale.y), Div(v.z, mLocalScale.z));
		}

		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

		/// <summary>Moves along the object's own axes unless Space.World is given.</summary>
		public void Translate(Vector3 translation, Space relativeTo = Space.Self)
		{
			position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
		}

		public void Translate(float x, float y, float z, Space relativeTo = Space.Self) { Translate(new Vector3(x, y, z), relativeTo); }

		public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }

		/// <summary>This object and its descendants, depth-first; activeOnly skips inactive objects and their subtrees.</summary>
		internal IEnumerable<GameObject> SubtreeObjects(bool activeOnly = false)
		{
			GameObject go = gameObject;
			if (activeOnly && !go.mActiveSelf) yield break;
			yield return go;
			foreach (Transform c in mChildren.ToArray())
				foreach (GameObject d in c.SubtreeObjects(activeOnly)) yield return d;
		}

		internal void CollectComponents(Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !gameObject.mActiveSelf) return;
			foreach (Component c in gameObject.mComponents) if (type.IsInstanceOfType(c)) found.Add(c);
			foreach (Transform child in mChildren) child.CollectComponents(type, includeInactive, found);
		}

		internal override void CopyEngineState(Component source, Func<object, object> remap)
		{
			Transform s = (Transform)source;
			mLocalPosition = s.mLocalPosition;
			mLocalRotation = s.mLocalRotation;
			mLocalScale = s.mLocalScale;
		}
	}
}
