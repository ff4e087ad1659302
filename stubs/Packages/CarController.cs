// Stand-in for the car controller package (RCCCarControllerV2 and RCCCarCamera): while enabled
// with its engine running the car turns the joystick's axes into wheel torque and steering; the
// camera follows the player's car from behind and above.
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

public class RCCCarControllerV2 : MonoBehaviour
{
    public enum WheelType
    {
        FWD,
        RWD,
        AWD
    }

    public WheelCollider FrontLeftWheelCollider;
    public WheelCollider FrontRightWheelCollider;
    public WheelCollider RearLeftWheelCollider;
    public WheelCollider RearRightWheelCollider;

    public Transform FrontLeftWheelTransform;
    public Transform FrontRightWheelTransform;
    public Transform RearLeftWheelTransform;
    public Transform RearRightWheelTransform;

    public Transform COM;
    public WheelType _wheelTypeChoise = WheelType.RWD;
    public float engineTorque = 1500f;
    public float brake = 2000f;
    /// <summary>Top speed in km/h.</summary>
    public float maxspeed = 80f;
    public float steerAngle = 25f;
    public bool engineRunning = true;

    public void KillOrStartEngine()
    {
        engineRunning = !engineRunning;
    }

    private void FixedUpdate()
    {
        if (!engineRunning)
        {
            return;
        }
        var rigid = GetComponent<Rigidbody>();
        var overSpeed = rigid.velocity.magnitude * 3.6f > maxspeed;
        var motor = overSpeed ? 0f : CrossPlatformInputManager.GetAxis("Vertical") * engineTorque;
        var hold = overSpeed ? brake : 0f;
        var driven = _wheelTypeChoise == WheelType.FWD
            ? new[] { FrontLeftWheelCollider, FrontRightWheelCollider }
            : _wheelTypeChoise == WheelType.RWD
                ? new[] { RearLeftWheelCollider, RearRightWheelCollider }
                : new[] { FrontLeftWheelCollider, FrontRightWheelCollider, RearLeftWheelCollider, RearRightWheelCollider };
        foreach (var w in new[] { FrontLeftWheelCollider, FrontRightWheelCollider, RearLeftWheelCollider, RearRightWheelCollider })
        {
            w.motorTorque = System.Array.IndexOf(driven, w) >= 0 ? motor / driven.Length * 2f : 0f;
            w.brakeTorque = hold;
        }
        FrontLeftWheelCollider.steerAngle = CrossPlatformInputManager.GetAxis("Horizontal") * steerAngle;
        FrontRightWheelCollider.steerAngle = FrontLeftWheelCollider.steerAngle;
    }
}

public class RCCCarCamera : MonoBehaviour
{
    public Transform playerCar;
    public float distance = 6f;
    public float height = 2.5f;

    private void LateUpdate()
    {
        if (playerCar == null)
        {
            return;
        }
        transform.position = playerCar.position - playerCar.forward * distance + Vector3.up * height;
        transform.LookAt(playerCar.position + Vector3.up);
    }
}
