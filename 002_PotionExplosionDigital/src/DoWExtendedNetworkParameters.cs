/*
 * Extends the inherited network parameters with an inspector-editable game identifier.
 */
using RentaBex.Common.Plugin.Domain.Data;
using UnityEngine;

public class DoWExtendedNetworkParameters : DoWNetworkParameters
{
    [Header("EvriNo Extention")]
    public string GameID = "PEX";
}
