/*
 * Edit-mode tool that turns the terrain's tree instances into child GameObjects. Setting del
 * clears the children; setting generate clears them, then places one random prefab per tree with a
 * random yaw and scale.
 */
using UnityEngine;

using System;


[ExecuteInEditMode]
public class TreeExporter: MonoBehaviour
{
	public GameObject[] prefab_trees;
	public Terrain terrain;
	public bool generate;
	public bool del;

	public float min_scale = 5f;
	public float max_scale = 7f;

	void Update()
	{
		if (del || generate)
		{
			while (transform.childCount > 0)
			{
				DestroyImmediate(transform.GetChild(0).gameObject);
			}
			del = false;
		}
		if (generate)
		{
			TerrainData terrainData = terrain.terrainData;
			float width = terrainData.size.x;
			float length = terrainData.size.z;
			float height = terrainData.size.y;
			TreeInstance[] trees = terrainData.treeInstances;
			foreach (TreeInstance tree in trees)
			{
				// Tree positions are fractions of the terrain size; on a 1000×600×1000 terrain,
				// (0.5, 0.1, 0.25) lands at (500, 60, 250) plus the terrain origin.
				Vector3 position = new Vector3(tree.position.x * width, tree.position.y * height, tree.position.z * length);
				position += terrain.transform.position;
				Quaternion rot = Quaternion.identity;
				// The integer Range makes yaw a whole degree from 0 to 359; scale is a float
				// between min_scale and max_scale.
				rot.eulerAngles = new Vector3(0, UnityEngine.Random.Range(0, 360), 0);
				GameObject newTree = (GameObject)Instantiate(prefab_trees[(UnityEngine.Random.Range(0, prefab_trees.Length))], position, rot);
				newTree.transform.localScale = Vector3.one * (UnityEngine.Random.Range(min_scale, max_scale));
				newTree.transform.parent = transform;
			}
			generate = false;
		}
	}
}
