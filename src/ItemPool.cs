/*
 * Last-in, first-out pool of components: Get pops the most recent Add, and Stack.Pop throws when
 * the pool is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemPool<T> where T : MonoBehaviour
{
    private Stack<T> _pool = new Stack<T>();

    public void Add(T t)
    {
        _pool.Push(t);
    }

    public T Get()
    {
        return _pool.Pop();
    }
}
