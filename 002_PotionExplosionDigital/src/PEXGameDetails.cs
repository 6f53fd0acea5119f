/*
 * Holds turn state and per-player scores as protobuf fields 1 to 4, with a text form and its
 * parser; gameConfiguration has no ProtoMember, so protobuf leaves it out.
 */
using System;
using ProtoBuf;
using PotionExplosionDigital.Rules;
using PEX.Extentions;

[ProtoContract]
[Serializable]
public class PEXGameDetails
{
    [ProtoMember(1)]
    public int playerNum;

    [ProtoMember(2)]
    public int activePlayer;

    [ProtoMember(3)]
    public int remainingSkillTokens;

    [ProtoMember(4)]
    public int[] scores;


    public PEDRulezConfiguration gameConfiguration;


    public string DEVSerialize()
    {
        return string.Format("${0},{1},{2},{3}$", activePlayer, playerNum, remainingSkillTokens, StringExt.ConcatenateAsSeparator(",", scores));
    }

    public static PEXGameDetails DEVDeserialize(string sDetails)
    {
        // Trailing '$' and ',' are trimmed here and a leading '$' below, so "$1,4,2,10,5$" gives
        // activePlayer 1, playerNum 4, remainingSkillTokens 2 and scores [10,5].
        string[] splitted = sDetails.TrimEnd('$', ',').Split(',');
        if (splitted.Length >= 3)
        {
            if(splitted[0][0] == '$')
            {
                splitted[0] = splitted[0].Substring(1);
            }
            PEXGameDetails details = new PEXGameDetails();
            details.activePlayer = int.Parse(splitted[0]);
            details.playerNum = int.Parse(splitted[1]);
            details.remainingSkillTokens = int.Parse(splitted[2]);
            details.scores = new int[splitted.Length - 3];
            for(int i = 3;i < splitted.Length;i++)
            {
                details.scores[i - 3] = int.Parse(splitted[i]);
            }
            return details;
        }
        else
        {
            // With fewer than three fields, the result keeps default zeros and a null scores
            // array.
            return new PEXGameDetails();
        }
    }
}
