/*
 * Packs a rules configuration's random seed, player count and available potions into an int array,
 * in that order.
 */
using PotionExplosionDigital.Rules;
using LSA.Logic.GenericInfrastructure;
using RentaBex.PlayReal.Plugin.Domain.GameConfiguration;

public class GameConfigurationTagEvent : GameEvent
{
    public GameConfigurationTagEvent() { }

    public static int[] Parameters(PEDRulezConfiguration c)
    {
        return new int[]
        {
            c.randomSeed,
            c.playerNum,
            c.availablePotions
        };
    }
}
