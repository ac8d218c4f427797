/*
 * Logs the attached MeshRenderer's world bounds center and size as errors every frame.
 */
using UnityEngine;

public class BoundTest : MonoBehaviour
{
	void Update () {
		var meshRenderer = GetComponent<MeshRenderer>();
		var bounds = meshRenderer.bounds;
		Debug.LogError(bounds.center);
		Debug.LogError(meshRenderer.bounds.size);
	}
}
