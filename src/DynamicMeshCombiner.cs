using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public sealed class DynamicMeshCombiner
{
	public static GameObject[] combineObjects(GameObject[] sourceObjects, GameObject parent, bool destroySource, bool deactivateSource, bool deactivateRenderer, bool deactivateCollider, bool addCollider)
	{
		/*
		 * This method combines multiple mesh objects into new single mesh objects,
		 * each consisting of vertices whose sum doesn't exceed the allowed 65000 maximum vertices.
		 * 
		 * Objects with more than 1 Material applied will be ignored and no new mesh objects will be produced with their material and mesh.
		 * If such objects must be combined, then an overloaded method might be written or other automated mesh combining tools must be used.
		 * This was done to avoid the chance of introducing errors by dealing with different array sizes
		 * and ordering of vertices in the newly generated objects.
		 */

		for (int j = sourceObjects.Length - 1; j >= 0; j--) {
			// Objects carrying more than one material are dropped here, walking backwards so each
			// removal leaves the indices still to be visited unchanged.
			if (sourceObjects [j].GetComponent<MeshRenderer> ()) {
				if (sourceObjects [j].GetComponent<MeshRenderer> ().sharedMaterials.Length > 1) {
					List<GameObject> objectList = sourceObjects.ToList ();
					objectList.RemoveAt (j);
					sourceObjects = objectList.ToArray ();
				}
			}
		}

		// One entry per distinct shared material, in first-seen order; objects without a
		// MeshRenderer add nothing and are never combined.
		List<Material> materials = new List<Material>();
		for (int i=0; i<sourceObjects.Length; i++)
		{
			if (sourceObjects[i].GetComponent<MeshRenderer>() != null)
			{
				if (!materials.Contains(sourceObjects[i].GetComponent<MeshRenderer>().sharedMaterial))
				{
					materials.Add(sourceObjects[i].GetComponent<MeshRenderer>().sharedMaterial);
				}
			}
		}
		
		// Entry i holds the objects whose shared material is materials[i], so both lists share one
		// index.
		List<GameObject[]> sameMaterialObjects = new List<GameObject[]>();
		for (int i=0; i<materials.Count; i++)
		{
			List<GameObject> meshObjects = new List<GameObject>();
			for (int j=0; j<sourceObjects.Length; j++)
			{
				if (sourceObjects[j].GetComponent<MeshRenderer>() != null && sourceObjects[j].GetComponent<MeshRenderer>().sharedMaterial == materials[i])
				{
					meshObjects.Add(sourceObjects[j]);
				}
			}
			sameMaterialObjects.Add(meshObjects.ToArray());
		}
		
		// Items in the outer array each corresponds to a certain material applied.
		// Items in the inner array each corresponds to objects made of the same material.
		
		List<MeshFilter[]> sameMaterialMeshFilters = new List<MeshFilter[]>();
		
		for (int j=0; j<sameMaterialObjects.Count; j++)
		{
			// The running count starts over per material, so a new batch also begins whenever the
			// material changes.
			int totalVertexCount = 0; // reset for new materials
			
			List<MeshFilter> sameMaterialMeshFilter = new List<MeshFilter>();
			for (int i=0; i<sameMaterialObjects[j].Length; i++)
			{
				if (sameMaterialObjects[j][i].GetComponent<MeshFilter>() != null)
				{
					totalVertexCount += sameMaterialObjects[j][i].GetComponent<MeshFilter>().sharedMesh.vertices.Length;
					
					// The check runs after the new mesh is counted but before it is added, so the
					// current batch is closed and this mesh opens the next one. Example: meshes of
					// 40000 and 30000 vertices give 70000, so the first goes alone and the second
					// starts a batch counted from its own 30000. A single mesh of 65000 or more
					// still forms its own batch, and an empty batch is emitted if it comes first.
					if (totalVertexCount >= 65000)
					{
						totalVertexCount = sameMaterialObjects[j][i].GetComponent<MeshFilter>().sharedMesh.vertices.Length;
						// We have reached the limit. Add what we have so far, then reset counter
						sameMaterialMeshFilters.Add(sameMaterialMeshFilter.ToArray());
						
						// Duplicating the material keeps materials[i] aligned with
						// sameMaterialMeshFilters[i] when one material is split into several
						// batches. The batch just closed is the last one added, so the slot is
						// inserted at its index, after the slots of earlier materials' batches.
						materials.Insert(sameMaterialMeshFilters.Count - 1, materials[sameMaterialMeshFilters.Count - 1]); // add extra slot for the extra mesh about to be added
						
						sameMaterialMeshFilter = new List<MeshFilter>();
					}

					sameMaterialMeshFilter.Add(sameMaterialObjects[j][i].GetComponent<MeshFilter>());
				}
			}
			sameMaterialMeshFilters.Add(sameMaterialMeshFilter.ToArray());
		}
		
		// Items in the outer array each corresponds to the set of mesh filters with a certain material.
		// Items in the inner array each corresponds with a mesh filter containing the shared mesh and the transform used.
		
		// Mesh filters are a finalized count of meshes to be combined, the count will not exceed 65000 vertices.
		
		List<GameObject> finalCombinedObjects = new List<GameObject>();
		
		// Each batch becomes one combined object with the material at the same index.
		for (int i=0; i<sameMaterialMeshFilters.Count; i++)
		{
			CombineInstance[] combine = new CombineInstance[sameMaterialMeshFilters[i].Length];
			
			// Setup some info for origin of collider geometry
			bool hasCollider = false;
			
			for (int j=0; j<sameMaterialMeshFilters[i].Length; j++)
			{
				// No RecalculateCenter() will take place to retain proper mesh origin alignment
				
				CombineInstance ci = new CombineInstance();
				ci.mesh = sameMaterialMeshFilters[i][j].sharedMesh;
				// The matrix maps each mesh from its own space into the space of its root
				// transform, so the combined mesh keeps the placement the parts had relative to
				// their roots.
				ci.transform = (sameMaterialMeshFilters[i][j].transform.root.worldToLocalMatrix * sameMaterialMeshFilters[i][j].transform.localToWorldMatrix);
				combine[j] = ci;

				// The first object of each batch decides whether that batch gets a MeshCollider.
				if (j == 0)
				{
					hasCollider = sameMaterialMeshFilters[i][j].GetComponent<MeshCollider>();
				}
				
				// Destroy or deactivate as desired
				if (destroySource)
				{
					// Destroy takes effect after the frame, so the mesh and transform read above
					// stay valid for this pass.
					GameObject.Destroy(sameMaterialMeshFilters[i][j].gameObject);
				}
				if (deactivateSource)
				{
					sameMaterialMeshFilters[i][j].gameObject.SetActive(false);
				}
				if (deactivateRenderer && sameMaterialMeshFilters[i][j].GetComponent<MeshRenderer>() != null)
				{
					sameMaterialMeshFilters[i][j].GetComponent<MeshRenderer>().enabled = false;
				}
				if (deactivateCollider && sameMaterialMeshFilters[i][j].GetComponent<Collider>() != null)
				{
					sameMaterialMeshFilters[i][j].GetComponent<Collider>().enabled = false;
				}
			}
			
			// Create new combined Object
			GameObject g = new GameObject("CombinedObject_" + i);
			// The combined object sits at the parent's identity local transform, so the parent is
			// expected to share the source root's space.
			g.transform.SetParent(parent.transform);
			g.transform.localScale = new Vector3(1f, 1f, 1f);
			g.transform.localPosition = new Vector3(0f, 0f, 0f);
			g.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			
			g.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			g.GetComponent<MeshFilter>().sharedMesh.CombineMeshes(combine);
			
			g.AddComponent<MeshRenderer>().sharedMaterial = materials[i];

			if (addCollider)
			{
				if (hasCollider)
				{
					g.AddComponent<MeshCollider>().sharedMesh = new Mesh();
					g.GetComponent<MeshCollider>().sharedMesh.CombineMeshes(combine);
					// Switching convex on and then off again leaves a non-convex collider.
					g.GetComponent<MeshCollider>().convex = true;
					g.GetComponent<MeshCollider>().convex = false;
				}
			}

			
			finalCombinedObjects.Add(g);
		}
		
		return finalCombinedObjects.ToArray();
	}
	
	/// <summary>
	/// Splits MeshCollider meshes into batches by the same vertex rule as combineObjects and builds
	/// collider-only objects. The source objects are left untouched.
	/// </summary>
	public static GameObject[] combineMeshCollidersComplex(GameObject[] sourceObjects, GameObject parent)
	{
		List<GameObject> finalCombinedCollisionObjects = new List<GameObject>();

		List<GameObject[]> sourceObjectsCollider = new List<GameObject[]>();

		int totalVertexCount = 0;
		List<GameObject> batch = new List<GameObject>();
		for (int i=0; i<sourceObjects.Length; i++)
		{
			if (sourceObjects[i].GetComponent<MeshCollider>() != null)
			{
				totalVertexCount += sourceObjects[i].GetComponent<MeshCollider>().sharedMesh.vertices.Length;

				// Same order as in combineObjects: the batch is closed before the mesh that
				// reaches 65000 is added to a new one, which is counted from that mesh.
				if (totalVertexCount >= 65000) {
					sourceObjectsCollider.Add(batch.ToArray ());
					totalVertexCount = sourceObjects[i].GetComponent<MeshCollider>().sharedMesh.vertices.Length;
					batch = new List<GameObject> ();
				}
				batch.Add (sourceObjects[i]);
			}
		}

		// Adds the last batch; with no collider input this is one empty batch, so an empty
		// collider object is still created.
		sourceObjectsCollider.Add(batch.ToArray ());
	
		for (int j = 0; j < sourceObjectsCollider.Count; j++) {
			CombineInstance[] combine = new CombineInstance[sourceObjectsCollider[j].Length];
			
			for (int i=0; i<sourceObjectsCollider[j].Length; i++)
			{
				CombineInstance ci = new CombineInstance();
				ci.mesh = sourceObjectsCollider [j][i].GetComponent<MeshCollider> ().sharedMesh;
				ci.transform = sourceObjectsCollider [j][i].transform.root.worldToLocalMatrix * sourceObjectsCollider [j][i].transform.localToWorldMatrix;
				combine[i] = ci;
			}

			// Create new combined Object
			GameObject g = new GameObject("CombinedColliderObject_" + j);
			g.transform.SetParent(parent.transform);
			g.transform.localScale = new Vector3(1f, 1f, 1f);
			g.transform.localPosition = new Vector3(0f, 0f, 0f);
			g.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);

			g.AddComponent<MeshCollider>().sharedMesh = new Mesh();
			g.GetComponent<MeshCollider>().sharedMesh.CombineMeshes(combine);
			g.GetComponent<MeshCollider>().convex = true;
			g.GetComponent<MeshCollider>().convex = false;

			finalCombinedCollisionObjects.Add(g);
		}
		return finalCombinedCollisionObjects.ToArray();
	}

	/// <summary>
	/// Objects with several materials are split into one object per submesh first, so that
	/// combineObjects can take them all. Objects without a MeshRenderer are dropped.
	/// </summary>
	public static GameObject[] combineObjectsComplex(GameObject[] sourceObjects,GameObject parent, bool destroySource, bool deactivateSource, bool deactivateRenderer, bool deactivateCollider, bool addCollider)
	{
		List<GameObject> meshObjects = new List<GameObject> ();
		for (int i = 0; i < sourceObjects.Length; i++) {
			if (sourceObjects [i].GetComponent<MeshRenderer> ()) {
				if (sourceObjects [i].GetComponent<MeshRenderer> ().sharedMaterials.Length > 1) {
					meshObjects.AddRange (DynamicMeshCombiner.splitSubmeshes (sourceObjects [i]));
				} else {
					meshObjects.Add(sourceObjects[i]);
				}
			}
		}

		return DynamicMeshCombiner.combineObjects (meshObjects.ToArray (), parent, destroySource, deactivateSource, deactivateRenderer, deactivateCollider, addCollider);
	}

	/// <summary>
	/// Returns one object per submesh using the matching material and the source's local transform
	/// under the same parent, then destroys the source. Returns none when there is no MeshFilter.
	/// </summary>
	private static GameObject[] splitSubmeshes(GameObject source) {
		List<GameObject> submeshObjects = new List<GameObject>();
		if (source.GetComponent<MeshFilter> ()) {
			for (int i = 0; i < source.GetComponent<MeshFilter> ().sharedMesh.subMeshCount; i++) {
				Mesh submesh = new Mesh ();
				Mesh sourceMesh = source.GetComponent<MeshFilter> ().sharedMesh;
				// A new mesh is built here, so the Mesh created on the previous line is never
				// used.
				submesh = DynamicMeshCombiner.extractMesh (sourceMesh, sourceMesh.GetTriangles (i), i);
				GameObject g = new GameObject ("Submesh_" + i);
				g.AddComponent<MeshFilter> ().sharedMesh = submesh;
				g.AddComponent<MeshRenderer> ().sharedMaterial = source.GetComponent<MeshRenderer> ().sharedMaterials [i];
				g.transform.SetParent (source.transform.parent);
				g.transform.localScale = source.transform.localScale;
				g.transform.localPosition = source.transform.localPosition;
				g.transform.localRotation = source.transform.localRotation;

				submeshObjects.Add (g);
			}
			GameObject.Destroy (source.gameObject);
		} else {
			return new GameObject[0];
		}
		return submeshObjects.ToArray ();
	}

	/// <summary>
	/// Copies the vertices a submesh uses into a compact mesh and renumbers the triangle indices.
	/// Example: indices 7,3,7 become vertices [7,3] and triangles 0,1,0.
	/// </summary>
	private static Mesh extractMesh(Mesh source, int[] subMeshTriangles, int subMeshIndex) {
		Mesh extracted = new Mesh ();

		List<int> triangles = new List<int>();
		List<Vector3> vertices = new List<Vector3>();
		List<Color> colors = new List<Color>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector2> uv1 = new List<Vector2>();
		List<Vector2> uv2 = new List<Vector2>();
		List<Vector2> uv3 = new List<Vector2>();
		List<Vector2> uv4 = new List<Vector2>();
		List <int> newTriangles = new List<int>();

		extracted.Clear();

		int triIndex = 0;
		int newTriIndex = 0;
		int oldTriIndex = 0;

		for (int i = 0; i < subMeshTriangles.Length; i++) {
			triIndex = subMeshTriangles[i];

			// Contains and IndexOf scan the list, so this costs time in proportion to the square
			// of the index count.
			if (!triangles.Contains (triIndex)) {
				oldTriIndex = newTriIndex;

				triangles.Add (triIndex);
				vertices.Add (source.vertices [triIndex]);

				// Optional channels are copied only when the source array covers the index, so
				// their lengths can fall short of the vertex count if a source channel is shorter.
				if (source.colors != null && source.colors.Length > triIndex) {
					colors.Add (source.colors [triIndex]);
				}
				if (source.normals != null && source.normals.Length > triIndex) {
					normals.Add (source.normals [triIndex]);
				}
				if (source.uv != null && source.uv.Length > triIndex) {
					uv1.Add (source.uv [triIndex]);
				}
				if (source.uv2 != null && source.uv2.Length > triIndex) {
					uv2.Add (source.uv2 [triIndex]);
				}
				if (source.uv3 != null && source.uv3.Length > triIndex) {
					uv3.Add (source.uv3 [triIndex]);
				}
				if (source.uv4 != null && source.uv4.Length > triIndex) {
					uv4.Add (source.uv4 [triIndex]);
				}

				newTriIndex++;
			} else {
				oldTriIndex = triangles.IndexOf(triIndex);
			}

			newTriangles.Add (oldTriIndex);
		}

		extracted.vertices = vertices.ToArray();
		extracted.triangles = newTriangles.ToArray();
		extracted.normals = normals.ToArray();

		// Empty channels are left unset instead of being assigned empty arrays.
		if (uv1.Count > 0) {
			extracted.uv = uv1.ToArray ();
		}
		if (uv2.Count > 0) {
			extracted.uv2 = uv2.ToArray ();
		}
		if (uv3.Count > 0) {
			extracted.uv3 = uv3.ToArray ();
		}
		if (uv4.Count > 0) {
			extracted.uv4 = uv4.ToArray ();
		}
		if (colors.Count > 0) {
			extracted.colors = colors.ToArray ();
		}

		return extracted;
	}
}
