// Stand-in for UnityEngine's objects, game objects, components and scenes: every object is kept in one list,
// as Unity's object registry; scene searches see the active ones in a loaded scene, Resources sees them all.
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public class Object : Il2CppObjectBase
{
	static readonly List<Object> All = new();

	public Object() => All.Add(this);

	public virtual string name { get; set; }

	internal virtual bool InScene => false;

	public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
	public static T[] FindObjectsOfType<T>() where T : Object => All.OfType<T>().Where(o => o.InScene).ToArray();
	internal static T[] Everything<T>() => All.OfType<T>().ToArray();
}

public static class Resources
{
	public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Everything<T>();
}

public sealed class GameObject : Object
{
	readonly List<Component> _components = new();
	bool _active = true;

	internal GameObject(string name, Scene scene, Transform parent = null)
	{
		this.name = name;
		this.scene = scene;
		AddComponent<Transform>().parent = parent;
	}

	public Scene scene { get; }
	public Transform transform => (Transform)_components[0];
	public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
	internal override bool InScene => scene.IsValid() && activeInHierarchy;

	/// <summary>
	/// Only flips a flag here; Unity also calls OnEnable or OnDisable on the object's behaviours.
	/// </summary>
	public void SetActive(bool value) => _active = value;

	public T AddComponent<T>() where T : Component, new()
	{
		var component = new T { gameObject = this };
		_components.Add(component);
		return component;
	}

	public T GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();
}

public class Component : Object
{
	public GameObject gameObject { get; internal set; }
	public Transform transform => gameObject.transform;
	public override string name { get => gameObject.name; set => gameObject.name = value; }
	internal override bool InScene => gameObject.InScene;

	public T GetComponentInParent<T>(bool includeInactive) where T : Component
	{
		for (var t = transform; t != null; t = t.parent)
			if (t.gameObject.GetComponent<T>() is { } found && (includeInactive || t.gameObject.activeInHierarchy))
				return found;
		return null;
	}
}

public class Behaviour : Component;
public class MonoBehaviour : Behaviour;

public sealed class Transform : Component
{
	public Transform parent { get; set; }
	public Vector3 localPosition { get; set; }
	public Vector3 localScale { get; set; } = new(1, 1, 1);
}
