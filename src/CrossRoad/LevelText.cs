/*
 * Displays city.level plus one, e.g. level 0 shows 1, set on Start and on every enable.
 */
using UnityEngine;

namespace CrossRoad
{
	public class LevelText : MonoBehaviour
	{

		public City city;

		public TextMesh level;

		void Start()
		{
			level.text = (city.level + 1).ToString();
		}

        private void OnEnable()
        {
			level.text = (city.level + 1).ToString();
		}
    }
}
