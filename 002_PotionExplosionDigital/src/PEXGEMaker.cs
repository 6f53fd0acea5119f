/*
 * Turns a logic consequence into graphic events sent to the callback given to the constructor.
 */
using System;
using System.Text;
using LSA.Logic.GenericInfrastructure;
using PotionExplosionDigital.Rules;
using PotionExplosionStandalone.Enums;

public class PEXGEMaker
{
    private Action<PEXGraphicEvent> output;
    private IBridgeSequence bridgeSequence;
    private PEXLogicBridgePlayerMaps[] playersBridgeMaps;
    private PEDigitalRulez rulebook;
    private PEDRulezConfiguration config;

    public PEXGEMaker(PEDigitalRulez rulebook, Action<PEXGraphicEvent> graphicInput)
    {
        output = graphicInput;
    }

    public PEXGraphicEvent LastInteractionTrigger { get; set; }

    /// <summary>
    /// Sends the printed consequence as a feedback event, then resends LastInteractionTrigger; if
    /// that was never set, null goes to the output.
    /// </summary>
    public void GeneratesPEXGraphicEventsForInvalid(Consequence invalidConsequence)
    {
        StringBuilder strb = new StringBuilder();
        PEDigitalRulez.PrintConsequence(invalidConsequence, strb);
        output.Invoke(new PEXGraphicEventGenericFeedback(strb.ToString()));
        output.Invoke(LastInteractionTrigger);     // ATT!!!: When researching for fails verify the pipeline start!!
    }
}
