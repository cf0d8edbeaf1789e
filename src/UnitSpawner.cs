/*
 * Places units at random free spots inside a box collider. Random points in its XZ bounds are
 * snapped to the NavMesh and accepted only when no collider on _unitLayer lies within
 * ConfigDynamic.CheckRadius. Spawn instantiates the prefab at such a spot and Respawn moves an
 * existing unit there. Each search makes up to 20 tries. On failure Spawn returns null and Respawn
 * leaves the unit where it is.
 */
using UnityEngine;
using UnityEngine.AI;

public class UnitSpawner : MonoBehaviour
{
    [SerializeField] private  BoxCollider _spawnCollider;
    [SerializeField] private ControllerUnit _controllerUnit;
    [SerializeField] private LayerMask _unitLayer;
    /// <summary>
    /// Number of random points tried before a search gives up.
    /// </summary>
    const int _maxAttempts = 20;

    public void Respawn(ControllerUnit controllerUnit)
    {
        if (TryGetFreePoint(out var point))
        {
            controllerUnit.transform.SetPositionAndRotation(point, Quaternion.identity);    
            // Warp moves the agent's internal position too; otherwise the agent could pull the
            // unit back to where it was.
            controllerUnit.GetComponent<NavMeshAgent>().Warp(point);
        }
    }

    public ControllerUnit Spawn()
    {
        ControllerUnit controllerUnit= null;
        if (TryGetFreePoint(out var point))
        {
            controllerUnit = Instantiate(_controllerUnit, position: point, rotation: Quaternion.identity);
            controllerUnit.GetComponent<NavMeshAgent>().Warp(point);
        }
        return controllerUnit;
    }
    
    /// <summary>
    /// Runs the same search as TryGetFreePoint, but with a 1-unit NavMesh sampling distance instead
    /// of 1.5.
    /// </summary>
    private bool TryGetFreePosition(out Vector3 result)
    {
        for (int i = 0; i < _maxAttempts; i++)
        {
            // результат уже на поверхности
            if (NavMesh.SamplePosition(GetRandomPointInArea(), out var hit, 1, NavMesh.AllAreas))
            {
                if (Physics.CheckSphere(hit.position, ConfigDynamic.CheckRadius, _unitLayer) == false)
                {
                    result = hit.position;
                    return true;
                }
            }
        }

        result = Vector3.zero;
        return false;
    }

    private Vector3 GetRandomPointInArea()
    {
        Vector3 center = _spawnCollider.bounds.center;
        Vector3 extents = _spawnCollider.bounds.extents;

        float offsetX = Random.Range(-extents.x, extents.x);
        float offsetZ = Random.Range(-extents.z, extents.z);

        // The collider's center height is used, so the NavMesh must lie within the sampling
        // distance of that height.
        return new Vector3(center.x + offsetX, center.y, center.z + offsetZ);
    }

    /// <summary>
    /// Each try samples the NavMesh within 1.5 units of a random point. A point is rejected if any
    /// collider on _unitLayer is inside the check sphere.
    /// </summary>
    private bool TryGetFreePoint(out Vector3 result)
    {
        for (int i = 0; i < _maxAttempts; i++)
        {
            Vector3 randomPoint = GetRandomPointInArea();

            // Проверяем, что есть NavMesh
            if (NavMesh.SamplePosition(randomPoint, out var hit, 1.5f, NavMesh.AllAreas))
            {
                // Проверяем, нет ли препятствий в этом месте
                if (!Physics.CheckSphere(hit.position, ConfigDynamic.CheckRadius, _unitLayer))
                {
                    result = hit.position;
                    return true;
                }
            }
        }

        result = Vector3.zero;
        return false;
    }
}
