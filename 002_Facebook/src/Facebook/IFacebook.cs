using UnityEngine;

namespace Facebook
{
    /// <summary>
    /// Callers pick what happens when a lookup finds nothing: create a new entry, or get null back.
    /// </summary>
    public enum IfNotExist
    {
        AddNew = 0,
        ReturnNull = 1
    }
    
    /// <summary>
    /// Callback with no arguments, handed to Init and called once initialization finishes.
    /// </summary>
    public delegate void InitDelegate();
}
