/*
 * Delegate shape for interpolating from a start to an end by a given value.
 */
using UnityEngine;

public delegate float Interpolation( float start, float end, float value );
