/*
 * Keeps a fixed set of inactive copies of one prefab, built as children in Start, and hands them
 * out and takes them back through a stack. Pop returns null once every copy is out, because the
 * pool never grows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool : MonoBehaviour
{
    Stack<GameObject> stackPool;

    [SerializeField]
    short count;
    [SerializeField]
    bool isNoResize;
    [SerializeField]
    GameObject obj;

    void Start()
    {
        stackPool = new Stack<GameObject>(count);

        for (int i = 0; i < count; ++i)
        {
            GameObject newItem = Instantiate(obj);
            newItem.transform.SetParent(transform);
            if (!isNoResize)
            {
                // Scale is reset to one unless isNoResize is set, so each copy keeps its own scale
                // under the pool's parent.
                newItem.transform.localScale = Vector3.one;
            }

            newItem.SetActive(false);
            stackPool.Push(newItem);
        }
    }

    public GameObject Pop()
    {
        if (stackPool.Count < 1)
        {
            return null;
        }

        GameObject popObj = stackPool.Pop();
        popObj.SetActive(true);
        return popObj;
    }

    public void Push(GameObject obj)
    {
        obj.SetActive(false);
        stackPool.Push(obj);
    }
}
