// Stand-in for the Unity engine's scene objects (not Unity's code): game objects holding
// components and a transform, and the messages the engine sends to scripts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string mName;

		public virtual string name
		{
			get { return mName; }
			set { mName = value; }
		}

		/// <summary>As in Unity, an object reference tests true when it is set.</summary>
		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null);
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class GameObject : Object
	{
		/// <summary>Every object of the scene, in the order they were made; the loop runs them.</summary>
		internal static readonly List<GameObject> all = new List<GameObject>();

		internal readonly List<Component> components = new List<Component>();
		bool active = true;

		public GameObject(string name)
		{
			this.name = name;
			lock (all)
				all.Add(this);
			AddComponent<Transform>();
		}

		public Transform transform
		{
			get { return (Transform)components[0]; }
		}

		public bool activeSelf
		{
			get { return active; }
		}

		public bool activeInHierarchy
		{
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			active = value;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in components)
				if (c is T)
					return c as T;
			return null;
		}

		public T[] GetComponents<T>() where T : class
		{
			List<T> found = new List<T>();
			foreach (Component c in components)
				if (c is T)
					found.Add(c as T);
			return found.ToArray();
		}

		public T GetComponentInChildren<T>() where T : class
		{
			T c = GetComponent<T>();
			foreach (Transform child in transform.children)
				if (c == null)
					c = child.gameObject.GetComponentInChildren<T>();
			return c;
		}

		/// <summary>
		/// Calls the method of that name, public or not, on every component, with the value when
		/// one is given.
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
				received |= c.Call(methodName, new object[] { value });
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public Transform transform { get { return gameObject.transform; } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() where T : class { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() where T : class { return gameObject.GetComponentInChildren<T>(); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			gameObject.SendMessage(methodName, value, options);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			gameObject.SendMessage(methodName, options);
		}

		/// <summary>
		/// Calls this component's method of that name, if it has one; what it throws is logged.
		/// </summary>
		internal bool Call(string methodName, object[] args)
		{
			for (Type t = GetType(); t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic
					| BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (m == null)
					continue;
				try
				{
					m.Invoke(this, m.GetParameters().Length == 0 ? null : args);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogError(e.InnerException);
				}
				return true;
			}
			return false;
		}
	}

	public class Behaviour : Component
	{
		bool mEnabled = true;
		internal bool started;

		/// <summary>Enabling a behaviour that already runs calls its OnEnable.</summary>
		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				bool wasEnabled = mEnabled;
				mEnabled = value;
				if (value && !wasEnabled && started)
					Call("OnEnable", null);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class Transform : Component
	{
		Transform mParent;
		Vector3 mEuler;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 position;

		public Transform parent
		{
			get { return mParent; }
			set
			{
				if (mParent != null)
					mParent.children.Remove(this);
				mParent = value;
				if (value != null)
					value.children.Add(this);
			}
		}

		/// <summary>Each angle is kept within 0..360, as the engine reports it.</summary>
		public Vector3 localEulerAngles
		{
			get { return mEuler; }
			set { mEuler = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z)); }
		}

		static float Wrap(float angle)
		{
			angle %= 360f;
			return angle < 0 ? angle + 360f : angle;
		}

		public void Rotate(float x, float y, float z)
		{
			localEulerAngles = new Vector3(mEuler.x + x, mEuler.y + y, mEuler.z + z);
		}
	}

	public class Camera : Behaviour
	{
		public Rect rect = new Rect(0, 0, 1, 1);
		public float orthographicSize = 1;

		/// <summary>The first camera of the scene.</summary>
		public static Camera main
		{
			get
			{
				lock (GameObject.all)
					return GameObject.all.Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null);
			}
		}

		/// <summary>Nothing is drawn: world x and y are taken as screen pixels.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return position;
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public class Rigidbody : Component
	{
		public bool freezeRotation;
	}

	public class TextAsset : Object
	{
	}
}
