/*
 * Keeps a single instance that survives scene loads and holds references to the unit and tower
 * managers.
 */
using UnityEngine;

public class ControllerGame : MonoBehaviour
{
    [SerializeField]  private ManagerUnits _managerUnits;
    [SerializeField] private ManagerTowers _managerTowers;
    public static ControllerGame Instance { get; private set; }

    private void Awake() {
        // A second copy destroys its own GameObject, so the first one stays as Instance.
        if (Instance != null && Instance != this) {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
    public void GetTargetTower(UnitId unitId, Transform transformUnit) {
    }

}
