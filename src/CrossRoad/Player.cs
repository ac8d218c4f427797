/*
 * Maps held input to the traffic light each frame. The light is green while the primary button is
 * held, and red when released, when the pointer is over a UI object, or once the game is over.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace CrossRoad
{
	public class Player : MonoBehaviour 
	{
		public Camera camera;
		public PlayerTraffic playerTraffic;

		#region Props

		public City CurrentCity
		{
			get { return GameManager.Ins.CurrentCity; }
		}

		#endregion // Props

		private void Start()
		{

		}

		private void Press()
		{
		}

		private void UnPress()
		{
		}

		private void Update()
		{
			if (EventSystem.current.IsPointerOverGameObject() ||
				EventSystem.current.IsPointerOverGameObject(0) || GameManager.IsGameOver) {
				GameManager.Ins.RedLight();
				return;
			}

			if (Input.GetMouseButton(0))
			{
				// Screen.height * 1f spans the whole screen, so any press below the top edge gives
				// green.
				if (Input.mousePosition.y < Screen.height * 1f){
					GameManager.Ins.GreenLight();
				}
                else GameManager.Ins.RedLight();
			}
			else
            {
				GameManager.Ins.RedLight();
			}
		}
	}
}
