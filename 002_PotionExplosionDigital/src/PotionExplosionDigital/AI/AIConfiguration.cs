/*
 * Declares an empty component class with no fields or methods.
 */
using UnityEngine;
using EvriNo.Utils;

namespace PotionExplosionDigital.AI
{
    public class AIConfiguration : MonoBehaviour
    {
    }
}
