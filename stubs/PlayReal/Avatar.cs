// Stand-in for the backend SDK's avatar catalogue (RentaBex.PlayReal.Plugin.Data.Avatars.Avatar).
namespace RentaBex.PlayReal.Plugin.Data.Avatars
{
    public class Avatar
    {
        public enum Type { Wizard }
    }
}
