namespace MELVITIA.Neton {
using System.Collections;
using System.Collections.Generic;

/// A dynamic object pool that maintains a pool of available objects.
///
/// The DynamicObjectPool class provides a pool of objects such that when the
/// GetObject method is called, it returns an object from the pool, or null
/// if the pool is empty.  When the ReturnObject
/// method is called, the object is returned to the pool.
///
/// The main purpose for this class is so that the caller doesn't need to know
/// anything about the object type, whether it be web packets or particle
/// system emitters.
///
public sealed class DynamicObjectPool<T> where T : class
{
	/// <summary>
	/// Objects are handed out in FIFO order.
	/// </summary>
	private Queue<T> objects;
   
	///
	/// Creates a pool of dynamic objects.
	///
	public DynamicObjectPool()
	{
		objects = new Queue<T>();
	}        
    

	///
	/// Get an object from the pool.
	///
	public T GetObject()
	{
        // The pool locks on itself, so outside code that locks the same pool instance will contend
        // with it.
        lock (this)
        {
            // An empty pool returns null, and the caller must create a new object.
            if (objects.Count > 0)
                return objects.Dequeue();

            return null;
        }
	}

	///
	/// Recyle an object after it has been used.
	///
	public void ReturnObject(T obj)
	{
        lock (this)
        {
            // Nulls are ignored. There is no duplicate check, so returning an object twice lets it
            // be handed out twice.
            if (obj != null)
                objects.Enqueue(obj);
        }
	}
}
}
