/*
 * Forwards each Write(string) call to Unity's debug log; the encoding is reported as UTF-8.
 */
using System.IO;

public class DebugLogWriter : TextWriter {
    public override void Write(string value)
    {
        base.Write(value);
        UnityEngine.Debug.Log(value);
    }

    public override System.Text.Encoding Encoding
    {
        get { return System.Text.Encoding.UTF8; }
    }
}
