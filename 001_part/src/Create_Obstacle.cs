/*
 * Pools three copies of one obstacle prefab and, every one or two seconds, activates one of them
 * in one of three lanes across the camera, on the same row the food spawner uses. Entry n always
 * lands in lane n, and a tick does nothing while that entry is still active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Create_Obstacle : MonoBehaviour
{
    public GameObject Obstacle;
    public List<GameObject> Obstacle_List;
    Camera cam;
    private void Start()
    {
        cam = GameObject.Find("Main Camera").GetComponent<Camera>();
        for (int i = 0; i < 3; i++)
        {
            Obstacle_List.Add(Instantiate(Obstacle, new Vector3(0, 0, 0), this.transform.rotation));
        }
        for (int i = 0; i < 3; i++)
        {
            Obstacle_List[i].SetActive(false);
        }
        StartCoroutine(Active_Obstacle());
    }
    void RandomActive()
    {
        // Lanes sit at -2/3, 0 and +2/3 of orthographicSize; size 6 gives x = -4, 0 or 4.
        int n = UnityEngine.Random.Range(0, 3);
        float fX_Pos = 0;
        if (n == 0)
            fX_Pos = -cam.orthographicSize * 2 / 3;
        else if (n == 1)
            fX_Pos = 0;
        else if (n == 2)
            fX_Pos = cam.orthographicSize * 2 / 3;
        if (!Obstacle_List[n].activeInHierarchy)
        {
            Obstacle_List[n].SetActive(true);
            Obstacle_List[n].transform.position = new Vector3(fX_Pos, -cam.orthographicSize * cam.aspect, 0);
        }
    }
    IEnumerator Active_Obstacle()
    {
        while (true)
        {
            // With int arguments the upper bound is excluded, so each wait is 1 or 2 seconds.
            yield return new WaitForSeconds(UnityEngine.Random.Range(1, 3));
            RandomActive();
        }
    }
    private void Destroy()
    {
        StopCoroutine(Active_Obstacle());
    }
}
