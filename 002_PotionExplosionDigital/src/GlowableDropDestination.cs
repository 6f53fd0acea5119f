/*
 * Drop destination that can be highlighted. Every assignment to Glow stores the value and forwards
 * it to the GlowRequest listener, even when the value is unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class GlowableDropDestination : DropDestination, IGlowableElementGraphic
{
    public Action<DropDestination, bool> GlowRequest;

    private bool _glow;
    public bool Glow
    {
        get { return _glow; }
        set
        {
            _glow = value;
            if (GlowRequest != null)
            {
                GlowRequest(this, _glow);
            }
        }
    }

}
