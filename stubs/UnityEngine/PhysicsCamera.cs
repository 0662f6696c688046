// Stand-in for Unity's engine (part PHYSICS): the camera's perspective projection and frustum tests, written from the game's calls.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f; // vertical, degrees
		public float nearClipPlane = 0.3f, farClipPlane = 1000f;

		public float aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }

		// First enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (var cam in Object.FindObjectsOfType<Camera>())
					if (cam.enabled && cam.tag == "MainCamera")
						return cam;
				return null;
			}
		}

		float tanHalf { get { return MathF.Tan(fieldOfView * 0.5f * MathF.PI / 180f); } }

		// x and y from 0 to 1 across the view (bottom left 0,0), z the depth along the view direction.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var tr = transform;
			var p = Quaternion.Inverse(tr.rotation) * (position - tr.position);
			float h = tanHalf * p.z, w = h * aspect;
			return new Vector3(0.5f + 0.5f * p.x / w, 0.5f + 0.5f * p.y / h, p.z);
		}

		// Ray from the near plane through a pixel (0,0 bottom left).
		public Ray ScreenPointToRay(Vector3 position)
		{
			float sw = Math.Max(Screen.width, 1), sh = Math.Max(Screen.height, 1), t = tanHalf;
			var local = new Vector3((2f * position.x / sw - 1f) * t * aspect, (2f * position.y / sh - 1f) * t, 1f);
			var tr = transform;
			var dir = tr.rotation * local;
			return new Ray(tr.position + dir * nearClipPlane, dir);
		}
	}

	public static class GeometryUtility
	{
		// Left, right, bottom, top, near, far; normals point into the frustum.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			var tr = camera.transform;
			var rot = tr.rotation;
			var pos = tr.position;
			float th = MathF.Tan(camera.fieldOfView * 0.5f * MathF.PI / 180f), tw = th * camera.aspect;
			var f = rot * new Vector3(0f, 0f, 1f);
			return new[]
			{
				new Plane(rot * new Vector3(1f, 0f, tw), pos),
				new Plane(rot * new Vector3(-1f, 0f, tw), pos),
				new Plane(rot * new Vector3(0f, 1f, th), pos),
				new Plane(rot * new Vector3(0f, -1f, th), pos),
				new Plane(f, pos + f * camera.nearClipPlane),
				new Plane(f * -1f, pos + f * camera.farClipPlane),
			};
		}

		// False when the box lies wholly outside one of the planes.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			var c = bounds.center;
			var e = bounds.extents;
			foreach (var p in planes)
			{
				var n = p.normal;
				if (p.GetDistanceToPoint(c) + Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z < 0f)
					return false;
			}
			return true;
		}
	}
}
