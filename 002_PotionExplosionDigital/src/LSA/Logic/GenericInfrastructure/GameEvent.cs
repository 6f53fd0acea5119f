using System.Text;
using LSA.Logic.GenericInfrastructure.MatchManager;

namespace LSA.Logic.GenericInfrastructure
{
	/// <summary>
	/// An event of a match: an id and its integer parameters. Causes are what a player asks for,
	/// consequences what the rules answer; the match history is a list of them.
	/// </summary>
	public class GameEvent
	{
		public int id;
		public int[] parameters;
		public GameEventType type;

		public GameEvent()
		{
			parameters = new int[0];
		}

		public GameEvent(GameEventType type, int id, params int[] parameters)
		{
			this.type = type;
			this.id = id;
			this.parameters = parameters ?? new int[0];
		}

		/// <summary>
		/// One save-file record: "$type,id,p0,p1,...". The leading '$' starts the record.
		/// </summary>
		public string Serialize()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append('$').Append((int)type).Append(',').Append(id);
			foreach (int p in parameters)
				sb.Append(',').Append(p);
			return sb.ToString();
		}

		public override string ToString()
		{
			return string.Format("{0} {1}({2})", type, id, string.Join(",", parameters));
		}
	}
}
