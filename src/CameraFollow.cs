/*
 * Places the camera rig at a fixed offset from a target, either at once or through a DOTween move,
 * and jitters the child camera each frame while shaking is on.
 */
using DG.Tweening;
using UnityEngine;

public class CameraFollow : MonoBehaviour {
	public static CameraFollow Ins;
	public Vector3 offset;
	public Camera camera;

	void Awake()
	{
		Ins = this;
	}

	public void SetTarget(Vector3 position)
	{
		transform.position = offset + position;
	}

	public void MoveTo(Vector3 position, float time)
	{
		// Kills any move still in progress so that two tweens don't fight over the position.
		transform.DOKill();
		transform.DOMove(offset + position, time).SetEase(Ease.InOutQuart);
	}

	private bool shaking = false;
	private float shakeAmount = 0.2f;
	void Update () {
		if (shaking)
		{
			// The offset lies within a sphere of radius 0.2 around the rig.
			camera.transform.localPosition = Random.insideUnitSphere * shakeAmount;
		}
	}

	public void Shaking(bool on)
	{
		shaking = on;
		if (!on)
		{
			camera.transform.localPosition = Vector3.zero;
		}
	}
}
