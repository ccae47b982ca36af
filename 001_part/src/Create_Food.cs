/*
 * Keeps a pool of food objects built from three prefabs and, once a second, switches one inactive
 * entry on at a random x along a row derived from the camera. Start must build the pool and
 * measure the camera before the coroutine starts, since RandomActive reads both. This class never
 * turns an entry off again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Create_Food : MonoBehaviour
{
    enum FoodType
    {
        Circle,Star,Triangle
    }
    public GameObject Food_Cb,Food_Cylind,Food_Sph;
    public List<GameObject> Food_List;
    public Camera cam;
    public float fCam_Half_Width;
    void Awake()
    {
        
    }
    private void Start()
    {
        Food_List = new List<GameObject>();
        // Two passes give six entries in the order Cb, Cylind, Sph, Cb, Cylind, Sph, and all start
        // hidden.
        for (int i = 0; i < 2; i++)
        {
            Food_List.Add(Instantiate(Food_Cb, new Vector3(0, 0, 0), this.transform.rotation));
            Food_List.Add(Instantiate(Food_Cylind, new Vector3(0, 0, 0), this.transform.rotation));
            Food_List.Add(Instantiate(Food_Sph, new Vector3(0, 0, 0), this.transform.rotation));
        }
        for (int i = 0; i < Food_List.Count; i++)
        {
            Food_List[i].SetActive(false);
        }

        // Half of orthographicSize bounds the random spawn x; size 10 gives 5, so x falls in
        // -5..5.
        fCam_Half_Width = cam.orthographicSize / 2;
        StartCoroutine(Active_Food());
    }
    void RandomActive()
    {
        // The int overload excludes 3, so n is 0, 1 or 2, picking the first Cb, Cylind or Sph
        // entry; if that entry is already active, this tick spawns nothing.
        int n = UnityEngine.Random.Range(0, 3);
        if (!Food_List[n].activeInHierarchy)
        {
            Food_List[n].SetActive(true);
            Food_List[n].transform.position = new Vector3(UnityEngine.Random.Range(-fCam_Half_Width, fCam_Half_Width), -cam.orthographicSize * cam.aspect, 0);
        }
    }
    IEnumerator Active_Food()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            RandomActive();
        }
    }
    private void Destory()
    {
        StopCoroutine(Active_Food());
    }
}
