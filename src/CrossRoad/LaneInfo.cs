/*
 * Holds one lane's scene references: start and end markers, an optional traffic-light point, and
 * the green and red light objects.
 */
using UnityEngine;

namespace CrossRoad
{
	public class LaneInfo : MonoBehaviour
	{
		public GameObject start;
		public GameObject end;

		public GameObject lightPoint;

		public GameObject greenLight;
		public GameObject redLight;

		#region Props

		public Vector3 StartPos
		{
			get { return start.transform.position; }
		}

		public Vector3 EndPos
		{
			get { return end.transform.position; }
		}

		public bool IsLight
		{
			// LightPos needs an assigned light point, so check this first.
			get { return lightPoint != null; }
		}

		public Vector3 LightPos { get { return lightPoint.transform.position; } }

		#endregion // Props

		/// <summary>
		/// Shows exactly one of the two lights; with no argument it shows red.
		/// </summary>
		public void Lights(bool green = false)
		{
			greenLight.SetActive(green);
			redLight.SetActive(!green);
		}
	}
}
