// Stand-in for the backend SDK's account record of its dev account picker (com.playreal.game.User).
namespace com.playreal.game
{
    public class User
    {
        public string Login;
    }
}
