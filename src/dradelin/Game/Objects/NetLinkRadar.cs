using System.Collections;
using UnityEngine;
using dradelin.Engine.Utility;

namespace dradelin.Game.Objects
{
	/// <summary>Radar Gameobject activated when in range.</summary>
	[AddComponentMenu("evlaVex/Objects/NetworkRadar")]
	public class NetLinkRadar : MonoBehaviour
	{
		/// <summary>Delai before reactivation if not disabled.</summary>
		public float autoActivationDelai = 10.0f;

		/// <summary>Sound played when reactivated automatically.</summary>
		public TriggerOnAction soundEnable;

		/// <summary>Sound played when disabled.</summary>
		public TriggerOnAction soundDisable;

		/// <summary>GameObject that rotates and have the detection script</summary>
		public RotationMovement rotationMovement;

		/// <summary>Script that listen to the links.</summary>
		public NetLinkRadarDetection radarSense;

		/// <summary>Radar Meshrenderer.</summary>
		public MeshRenderer radarRenderer;

		/// <summary>Radar Material.</summary>
		private Material m_radarMaterial = null;

		/// <summary>Second last checkpoint.</summary>
		private Vector3 m_secondLastCheckpoint;

		/// <summary>Maximum radar trail lenght before stop.</summary>
		public float trailMaxLenght = 55.0f;

		/// <summary>Construction of the NetLinkRadar component.</summary>
		private void Awake()
		{
			// Missing references are looked up in children, including inactive ones, because the
			// rotating part can start inactive.
			if (!rotationMovement)
			{
				rotationMovement = GetComponentInChildren<RotationMovement>(true);
			}

			if (!radarSense)
			{
				radarSense = GetComponentInChildren<NetLinkRadarDetection>(true);
			}

			if (!radarRenderer)
			{
				radarRenderer = GetComponentInChildren<MeshRenderer>(true);
			}

			if (radarRenderer)
			{
				// Reading .material gives this renderer its own material copy, so changing
				// _SizeGradiant affects only this radar.
				m_radarMaterial = radarRenderer.material;
			}
		}

		/// <summary>Update method of NetLinkRadar.</summary>
		private void Update()
		{
			if (!rotationMovement)
			{
				return;
			}

			if (rotationMovement.rotationType == RotationMovement.RotationType.Rotating)
			{
				// When rotating continuously, the trail stays at full length, and its sign follows
				// the direction of rotation.
				SetMaterialAngle(rotationMovement.clockwise ? trailMaxLenght : -trailMaxLenght);
			}
			else if (rotationMovement.rotationType == RotationMovement.RotationType.Sweeping)
			{
				DetectSweepWaypoint();

				// Sweeping mode needs radarSense and both sensor transforms assigned. The trail
				// length is the unsigned angle between the two sensors, from 0 to 180.
				float _angle = Vector3.Angle(
					radarSense.sensorTr.position - transform.position,
					radarSense.endSensorTr.position - transform.position);
				// The sign comes from the cross product, so a 30 degree gap with a positive y
				// becomes -30 and the trail faces the right way.
				if (Vector3.Cross(
					radarSense.sensorTr.position - transform.position,
					radarSense.endSensorTr.position - transform.position).y > 0.0f)
				{
					_angle = -_angle;
				}

				SetMaterialAngle(_angle);
			}
		}

		/// <summary>Detect when the sensors pass a sweeping waypoint.</summary>
		private void DetectSweepWaypoint()
		{
			if (!rotationMovement || rotationMovement.SweepingWaypoint == null || 
				rotationMovement.SweepingWaypoint.Length < 1)
			{
				return;
			}

			Vector3 _dir = radarSense.sensorTr.position - transform.position;
			Quaternion _lookRot = Quaternion.LookRotation(_dir);
			// The yaw is shifted by 90 degrees and wrapped to 0..360, so a yaw of 300 gives 30. A
			// waypoint matches when its y is within 5 degrees.
			float _sensorAngle = (_lookRot.eulerAngles.y + 90) % 360;

			_dir = radarSense.endSensorTr.position - transform.position;
			_lookRot = Quaternion.LookRotation(_dir);
			float _endAngle = (_lookRot.eulerAngles.y + 90) % 360;

			foreach (Vector3 _wp in rotationMovement.SweepingWaypoint)
			{
				if (Mathf.Abs(_wp.y - _sensorAngle) < 5.0f)
				{
					Debug.Log("FIRST ON SWEEPING POINT");
				}
				if (Mathf.Abs(_wp.y - _endAngle) < 5.0f)
				{
					Debug.Log("SECOND ON SWEEPING POINT");
				}
			}
		}

		/// <summary>Disable the radar and start corroutine for autoEnable if not manually enabled.</summary>
		public void DisableRadar()
		{
			if (soundDisable)
			{
				soundDisable.Play(gameObject);
			}
			DisableRadarSense();
			// This cancels any pending AutoEnable, so a repeated disable restarts the delay
			// instead of stacking reactivations.
			StopAllCoroutines();
			StartCoroutine(AutoEnable());
		}

		/// <summary>Disable the radar sense</summary>
		public void DisableRadarSense()
		{
			if (radarSense)
			{
				radarSense.enabled = false;
			}
			if (rotationMovement)
			{
				rotationMovement.enabled = false;
				rotationMovement.gameObject.SetActive(false);
			}
		}

		/// <summary>Enable the radar sense.</summary>
		public void EnableRadarSense()
		{
			if (soundEnable)
			{
				soundEnable.Play(gameObject);
			}
			if (radarSense)
			{
				radarSense.enabled = true;
			}
			if (rotationMovement)
			{
				rotationMovement.enabled = true;
				rotationMovement.gameObject.SetActive(true);
			}
		}

		/// <summary>Coroutine to delay enabling of radar.</summary>
		private IEnumerator AutoEnable()
		{
			yield return new WaitForSeconds(autoActivationDelai);
			EnableRadarSense();
		}

		/// <summary>Set the material angle.</summary>
		private void SetMaterialAngle(float value)
		{
			// Does nothing when there is no material or the shader has no _SizeGradiant property.
			if (!m_radarMaterial || !m_radarMaterial.HasProperty("_SizeGradiant"))
			{
				return;
			}

			m_radarMaterial.SetFloat("_SizeGradiant", value);
		}
	}
}
