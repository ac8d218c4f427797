/*
 * Keeps one persistent quality controller: the first instance survives scene loads and later ones
 * are destroyed. On Awake it applies the level saved under a per-device PlayerPrefs key, or a
 * default picked from system memory. Every change goes through the QualityLevel setter. The setter
 * clamps the level, applies Unity's quality level and frame rate, saves it and raises both change
 * events.
 */
using UnityEngine;
using CrossRoad;

namespace Quality
{
	public class QualitySettingsController : MonoBehaviour
	{
		/// <summary>
		/// Values are passed as Unity quality level indices; LENGTH is only the count used for
		/// wrapping.
		/// </summary>
		public enum QualityType
		{
			LOW,
			MEDIUM,
			HIGH,
			ULTRA,
			LENGTH
		}

		private const string PrefabPath = "Quality/QualitySettingsController";

		protected static QualitySettingsController instance;

		public static bool IsReady;

		public delegate void QualityLevelChanged (int quality);

		public delegate void QualityLevelTypeChanged (QualityType quality);

		public static event QualityLevelChanged OnQualityLevelChanged;

		public static event QualityLevelTypeChanged OnQualityLevelTypeChanged;

		[SerializeField]
		private int DebugMemSize = -1;

		private const string QualityDataNamePostfix = "QualityDataName";

		private string QualityDataName
		{
			get
			{
				// The key includes the device name, so each device keeps its own saved level.
				return string.Format ("{0}_{1}", QualityDataNamePostfix, SystemInfo.deviceName);
			}
		}

		public int DefaultQualityLevel
		{
			get
			{
                int value = (int)QualityType.ULTRA;
                int memSize = SystemInfo.systemMemorySize;

                // Memory is in MB: 2048 or less gives LOW, up to 3072 MEDIUM, up to 4096 HIGH and
                // more than that ULTRA; a 3000 MB device gets MEDIUM.
                if (memSize <= 2048)
                {
                    value = (int)QualityType.LOW;
                }
                else if (memSize <= 3072)
                {
                    value = (int)QualityType.MEDIUM;
                }
                else if (memSize <= 4096)
                {
                    value = (int)QualityType.HIGH;
                }
                else
                {
                    value = (int)QualityType.ULTRA;
                }

                return value;
            }
		}

		public QualityType QualityLevelType { get; private set; }

		public int QualityLevel
		{
			get { return PlayerPrefs.GetInt(QualityDataName, (int)QualityType.ULTRA); }
			private set
			{ 
				// Clamps to 0 through 3, so LENGTH or any input out of range becomes ULTRA or LOW.
				value = Mathf.Clamp(value, 0, (int)QualityType.ULTRA);
                Debug.LogError("QualityLevel " + value);

                QualityLevelType = (QualityType)value;
				QualitySettings.SetQualityLevel(value);

				switch (QualityLevelType)
				{
					// LOW caps at 30 fps; every other level targets 60.
					case QualityType.LOW: Application.targetFrameRate = 30; break;
					case QualityType.MEDIUM: 
						
						Application.targetFrameRate = 60; 
						break;

					case QualityType.HIGH:
					case QualityType.ULTRA: Application.targetFrameRate = 60; break;
				}

				PlayerPrefs.SetInt(QualityDataName, value);

				if (OnQualityLevelChanged != null)
				{
					OnQualityLevelChanged(value);
				}

				if (OnQualityLevelTypeChanged != null)
				{
					OnQualityLevelTypeChanged(QualityLevelType);
				}
			}
		}

		private void Awake()
		{
			if (IsReady)
			{
				// For a duplicate instance, remove only the component if the object has children,
				// otherwise the whole object.
				if (transform.childCount > 0)
				{
					Destroy(this);
				}
				else
				{
					Destroy(gameObject);
				}
			}
			else
			{
				IsReady = true;
				// DontDestroyOnLoad only works on root objects, so the object is unparented first.
				transform.parent = null;
				DontDestroyOnLoad(this);
			}

			if (PlayerPrefs.HasKey(QualityDataName))
			{
				SetQualityLevel(QualityLevel);
			}
			else
			{
				SetQualityLevel(DefaultQualityLevel);
			}
		}

		public void SwitchQualityLevel()
		{
			SetPrevQualityLevel();
		}

		public void SetQualityLevel(QualityType level)
		{
			SetQualityLevel((int)level);
		}

		public void SetQualityLevel(int level)
		{
			QualityLevel = level;
		}

		public void SetNextQualityLevel()
		{
			// Steps from Unity's current level and wraps: ULTRA plus one reaches LENGTH and
			// becomes LOW.
			int level = QualitySettings.GetQualityLevel();
			level++;
			if (level >= (int)QualityType.LENGTH) level = (int)QualityType.LOW;
			SetQualityLevel(level);
		}

		public void SetPrevQualityLevel()
		{
			int level = QualitySettings.GetQualityLevel();
			level--;
			// Going below LOW wraps to ULTRA; SwitchQualityLevel steps in this direction.
			if (level < (int)QualityType.LOW) level = (int)QualityType.ULTRA;
			SetQualityLevel(level);
		}
	}
}
