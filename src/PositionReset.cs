/*
 * Remembers where its object first stood and can return it there with its Rigidbody2D motion
 * stopped.
 */
using UnityEngine;

public class PositionReset : MonoBehaviour {

    private Vector3 _spawnPos;
    private bool _started;

    // Use this for initialization
    void Start () {

        _spawnPos = transform.position;
        _started = true;

    }


    public void Reset()
    {
        // Does nothing before Start has recorded the spawn point.
        if (!_started) return;
        transform.position = _spawnPos;
        transform.rotation = Quaternion.identity;
        GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        GetComponent<Rigidbody2D>().angularVelocity = 0;


    }



}
