/*
 * A Unity component that only declares a private frame-time value.
 */
using UnityEngine;

public class FPSMeter : MonoBehaviour
{
	private float deltaTime;
}
