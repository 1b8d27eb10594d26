/*
 * Builds one mesh of light spots, turning each LightSpotsPoint into three diamond-shaped quads
 * lying in the XZ, XY and YZ planes. LightSpotsRenderer finds or adds a MeshFilter and
 * MeshRenderer and owns a LightSpotsMeshbuffer. Build passes the point list to the buffer, which
 * fills its vertex, triangle, colour and UV arrays in that order and marks itself dirty; Apply
 * then copies them into the mesh. The vertex array holds three blocks of 4 vertices per point, one
 * block per plane, and the colour and UV passes rely on that layout.
 */
using UnityEngine;
using System.Collections.Generic;
using LightSpots;

namespace LightSpots
{
	[System.Serializable]
	public class LightSpotsMeshbuffer
	{
		[HideInInspector][SerializeField]
		private Mesh mesh;

		[HideInInspector][SerializeField]
		private MeshFilter filter;
		
		/// <summary>
		/// Set by each Update call and cleared by Apply, so Apply does nothing unless data changed.
		/// </summary>
		private bool isDirty;
		
		[SerializeField][HideInInspector]
		private Vector3[] vertices = new Vector3[0];
		
		[SerializeField][HideInInspector]
		public int[] triangles = new int[0];
		
		[SerializeField][HideInInspector]
		public Vector2[] uvs = new Vector2[0];
		
		[SerializeField][HideInInspector]
		public Color32[] colors = new Color32[0];

		public LightSpotsMeshbuffer(MeshFilter _filter)
		{
			filter = _filter;
		}
		
		/// <summary>
		/// Created lazily with DontSave, so the generated mesh is not saved with the scene.
		/// </summary>
		public Mesh Mesh
		{
			get
			{
				if (mesh == null)
				{
					mesh = new Mesh();
					mesh.name = "LightSpotsMesh";
					mesh.hideFlags = HideFlags.DontSave;
				}
				return mesh;
			}
		}
		
		private void SetDirty(bool value)
		{
			isDirty = value;
		}
		
		/// <summary>
		/// Order matters: colours and UVs size their arrays from vertices.Length, which
		/// UpdateVertices sets.
		/// </summary>
		public void UpdatePoints(System.Collections.Generic.List<LightSpotsPoint> points, bool useWorldSpace, float sizeMultiplier)
		{
			UpdateVertices(points, useWorldSpace, sizeMultiplier);
			UpdateColors(points);
			UpdateUVs(points);
		}
		
		public void UpdateVertices(System.Collections.Generic.List<LightSpotsPoint> points, bool useWorldSpace, float sizeMultiplier)
		{
			// An empty list leaves every array and the dirty flag as they were.
			if (points.Count < 1)
				return;
			
			// 12 vertices and 18 triangle indices per point; for 2 points that is 24 and 36, with
			// the second and third blocks starting at vertex 8 and 16 and at index 12 and 24.
			vertices = new Vector3[points.Count * 4 * 3];
			triangles = new int[points.Count * 6 * 3];
			
			int vertexIndex = points.Count * 4;
			int triangleIndex = points.Count * 6;

			Vector3 pos;
			float psize;
			for (int i = 0; i < points.Count; i++)
			{
				pos = points[i].pos;
				psize =sizeMultiplier * points[i].size;
				
				// Four vertices at plus and minus psize along two axes form a diamond, and
				// triangles (1,2,0) and (0,3,1) cover it.
				vertices[i*4] = pos + Vector3.right * psize;
				vertices[i*4+1] = pos - Vector3.right * psize;
				vertices[i*4+2] = pos + Vector3.forward * psize;
				vertices[i*4+3] = pos - Vector3.forward * psize;
				
				triangles[i*6] = i*4+1;
				triangles[i*6+1] = i*4+2;
				triangles[i*6+2] = i*4+0;
				triangles[i*6+3] = i*4+0;
				triangles[i*6+4] = i*4+3;
				triangles[i*6+5] = i*4+1;
			}
			
			for (int i = 0; i < points.Count; i++)
			{
				pos = points[i].pos;
				psize =sizeMultiplier * points[i].size;
				
				vertices[i*4+vertexIndex] = pos + Vector3.right * psize;
				vertices[i*4+1+vertexIndex] = pos - Vector3.right * psize;
				vertices[i*4+2+vertexIndex] = pos + Vector3.up * psize;
				vertices[i*4+3+vertexIndex] = pos - Vector3.up * psize;
				
				triangles[i*6+triangleIndex] = i*4+1+vertexIndex;
				triangles[i*6+1+triangleIndex] = i*4+2+vertexIndex;
				triangles[i*6+2+triangleIndex] = i*4+0+vertexIndex;
				triangles[i*6+3+triangleIndex] = i*4+0+vertexIndex;
				triangles[i*6+4+triangleIndex] = i*4+3+vertexIndex;
				triangles[i*6+5+triangleIndex] = i*4+1+vertexIndex;
			}
			
			triangleIndex *= 2;
			vertexIndex *= 2;
			
			for (int i = 0; i < points.Count; i++)
			{
				pos = points[i].pos;
				psize =sizeMultiplier * points[i].size;
				
				vertices[i*4+vertexIndex] = pos + Vector3.up * psize;
				vertices[i*4+1+vertexIndex] = pos - Vector3.up * psize;
				vertices[i*4+2+vertexIndex] = pos + Vector3.forward * psize;
				vertices[i*4+3+vertexIndex] = pos - Vector3.forward * psize;
				
				triangles[i*6+triangleIndex] = i*4+1+vertexIndex;
				triangles[i*6+1+triangleIndex] = i*4+2+vertexIndex;
				triangles[i*6+2+triangleIndex] = i*4+0+vertexIndex;
				triangles[i*6+3+triangleIndex] = i*4+0+vertexIndex;
				triangles[i*6+4+triangleIndex] = i*4+3+vertexIndex;
				triangles[i*6+5+triangleIndex] = i*4+1+vertexIndex;
			}

			// Positions are taken as world coordinates and converted into the filter's local
			// space, since mesh vertices are local.
			if (useWorldSpace)
			{
				for (int i=0;i<vertices.Length;i++)
				{
					vertices[i]=filter.transform.InverseTransformPoint(vertices[i]);
				}
			}
			
			SetDirty(true);
		}
		
		public void UpdateColors(System.Collections.Generic.List<LightSpotsPoint> points)
		{
			if (points.Count < 1)
				return;
			
			colors = new Color32[vertices.Length];
			
			// divider is one block of 4 vertices per point; within each block vertex i belongs to
			// point i/4, e.g. vertex 5 to point 1.
			int divider = colors.Length / 3;
			
			for (int i = 0; i < colors.Length/3; i++)
			{
				colors[i] = points[i / 4].color;
			}
			for (int i = 0; i < colors.Length/3; i++)
			{
				colors[i+divider] = points[i / 4].color;
			}
			
			divider *= 2;
			for (int i = 0; i < colors.Length/3; i++)
			{
				colors[i+divider] = points[i / 4].color;
			}
			
			SetDirty(true);
		}
		
		public void UpdateUVs(System.Collections.Generic.List<LightSpotsPoint> points)
		{
			if (points.Count < 1)
				return;
			
			uvs = new Vector2[vertices.Length];
			
			// Every group of four vertices maps its diamond corners to the four texture corners,
			// so each quad shows the whole texture.
			for (int i = 0; i < uvs.Length/4; i++)
			{
				uvs[i*4].x = 1.0f;
				uvs[i*4].y = 0.0f;

				uvs[i*4+1].x = 0.0f;
				uvs[i*4+1].y = 1.0f;
				
				uvs[i*4+2].x = 0.0f;
				uvs[i*4+2].y = 0.0f;
				
				uvs[i*4+3].x = 1.0f;
				uvs[i*4+3].y = 1.0f;
			}
			
			SetDirty(true);
		}

		public void Apply()
		{
			if (! isDirty)
				return;
			
			// Clearing first means the new triangles are never checked against an old vertex
			// count.
			Mesh.Clear();
			Mesh.MarkDynamic();
			Mesh.vertices = vertices;
			Mesh.triangles = triangles;
			Mesh.uv = uvs;
			Mesh.colors32 = colors;
			Mesh.RecalculateBounds();

			filter.sharedMesh = Mesh;

			SetDirty(false);
		}
	}

	[System.Serializable]
	public class LightSpotsPoint
	{
		//vector3 pos; _size; color color
		public Vector3 pos;
		/// <summary>
		/// The parameterless constructor overrides this white initialiser with grey.
		/// </summary>
		public float size = 1.0F;
		public Color32 color = (Color32)Color.white;

		public LightSpotsPoint()
		{
			pos = Vector3.zero;
			size = 1.0F;
			color = (Color32)Color.grey;
		}
		
		public LightSpotsPoint(Vector3 _pos, float _size, Color _color)
		{
			pos = _pos;
			size = _size;
			color = (Color32)_color;
		}
	}

	[AddComponentMenu("LightSpots/LightSpotsRenderer")]			//in order to use this on a gameobject with "RequireComponent"
	public class LightSpotsRenderer : MonoBehaviour
	{
		[Tooltip("Use Local or World space")]
		public bool useWorldSpace;
		
		[Tooltip("Destroy this component on Start, just keeping the mesh/renderer")]
		public bool isStatic;
		
		[HideInInspector]
		public MeshRenderer meshRenderer;
		
		private MeshFilter meshFilter;

		public LightSpotsMeshbuffer meshBuffer;
		
		[HideInInspector]
		public List<LightSpotsPoint> points = new List<LightSpotsPoint>();
		
		[HideInInspector]
		public Color colorTint = Color.white;

		void Start()
		{
			Init();
		}


		/// <summary>
		/// pts must hold at least one point: pts[0].size multiplies every point's size, so sizes 2
		/// and 3 give half-extents 4 and 6. Init must have run, through Start or directly, so that
		/// meshBuffer exists.
		/// </summary>
		public void Build(List<LightSpotsPoint> pts)
		{
			points=pts;
			meshBuffer.UpdatePoints(points, useWorldSpace,pts[0].size);
			meshBuffer.Apply();
			enabled=false;		//we need to build it only once now, as we only draw static lines to the terminal etc. Lines/planes will come later using the same points[] buffer
		}
		
		public void Init()
		{
			if(meshFilter == null) GetMeshFilter();
			if(meshRenderer == null) GetMeshRenderer();
			
			// Each Init replaces the buffer with a fresh one bound to the current filter.
			meshBuffer = new LightSpotsMeshbuffer(meshFilter);
		}
		
		private void GetMeshFilter()
		{
			meshFilter = gameObject.GetComponent<MeshFilter>();

			if(meshFilter == null)
			{
				meshFilter = gameObject.AddComponent<MeshFilter>();
			}
		}
		
		private void GetMeshRenderer()
		{
			meshRenderer = gameObject.GetComponent<MeshRenderer>();
			
			if(meshRenderer == null)
			{
				meshRenderer = gameObject.AddComponent<MeshRenderer>();
			}
			
			// Shadows and light and reflection probes are switched off for the spot mesh.
			meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			meshRenderer.receiveShadows = false;
			meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
			meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
		}
	}
}
