// Stand-in for UnityEngine's cameras, canvases, renderers and materials: what they hold, nothing drawn.
namespace UnityEngine;

public sealed class Camera : Behaviour;

public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

public sealed class Canvas : Behaviour
{
	public RenderMode renderMode { get; set; }
	public Camera worldCamera { get; set; }
	public float planeDistance { get; set; } = 100;
}

public sealed class Material : Object;

public class Renderer : Component
{
	/// <summary>The mesh's size before the transform's scale.</summary>
	internal Vector3 mesh;
	public Material sharedMaterial { get; set; }
	public Bounds bounds => new() { size = new(mesh.x * transform.localScale.x, mesh.y * transform.localScale.y, mesh.z * transform.localScale.z) };
}

public sealed class MeshRenderer : Renderer;

public struct Bounds
{
	public Vector3 size;
}

public static class Application
{
	public static string dataPath { get; internal set; }
}
