/*
 * Rebuilds the NavMeshSurface on this object every half second for as long as the component runs,
 * so agents path over a navmesh that follows changes in the scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class FieldBaking : MonoBehaviour
{
    private NavMeshSurface _surface;

    private IEnumerator TimeUpdate()
    {
        while (true)
        {
            _surface.BuildNavMesh();
            yield return new WaitForSeconds(0.5f);
        }
        // ReSharper disable once IteratorNeverReturns
    }

    private void Start()
    {
        _surface = gameObject.GetComponent<NavMeshSurface>();

        StartCoroutine(TimeUpdate());
    }
}
