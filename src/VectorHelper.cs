/*
 * Rotates 2D vectors by quarter turns or reverses them, and builds three-point paths with a random
 * middle point.
 */
using UnityEngine;

public class VectorHelper {

    public static Vector2 GetLeft(Vector2 v)
    {
        return new Vector2(-v.y, v.x);
    }
    public static Vector2 GetRight(Vector2 v)
    {
        return new Vector2(v.y, -v.x);
    }
    public static Vector2 GetBack(Vector2 v)
    {
        return new Vector2(-v.x, -v.y);
    }

    public static Vector3[] GetRandomPath(Vector3 src, Vector3 dest)
    {
        Vector3[] path = new Vector3[3];

        path[0] = src;
        path[2] = dest;

        // Middle x and y fall between the endpoints' values; its z stays 0 from the new array.
        path[1].x = Random.Range(src.x, dest.x);
        path[1].y = Random.Range(src.y, dest.y);

        return path;
    }
}
