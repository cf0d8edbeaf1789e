/*
 * Rotates the object about its Y axis to face along the camera-to-object direction. It does this
 * once on Start, and every LateUpdate when _isUpdateRotate is set.
 */
using UnityEngine;

public class LookAtCameraOnlyY : MonoBehaviour
{
    [SerializeField] private bool _isUpdateRotate;

    private Camera _camera;

    private void Awake() {
        _camera = Camera.main;
    }

    private void Start() {
        RotateToCamera();
    }

    private void LateUpdate() {
        if (_isUpdateRotate) {
            RotateToCamera();
        }
    }

    private void RotateToCamera() {
        if (_camera == null) return;

        Vector3 direction = transform.position - _camera.transform.position;
        direction.x = 0f;

        // Skips rotating when the remaining offset is near zero, because no direction can be taken
        // from it.
        if (direction.sqrMagnitude < 0.0001f) return;

        float targetYaw = Quaternion.LookRotation(direction).eulerAngles.y;

        // Keeps the current X and Z angles and replaces only the yaw.
        Vector3 euler = transform.eulerAngles;
        euler.y = targetYaw;
        transform.eulerAngles = euler;
    }

}
