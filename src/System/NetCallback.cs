/*
 * Callback type taking a WWW request and an integer index.
 */
using UnityEngine;

namespace System
{
    public delegate void NetCallback(WWW data, int index);
}
