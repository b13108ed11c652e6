/*
 * Runs a Rhino command whose script body sits encrypted in the assembly's "ScriptCode" resources
 * under "mcsVisibilityAnnotationTextLeader". The first run loads the text, decrypts it, wraps it
 * as a RunScript command and caches it in m_script. Later runs reuse the cached text.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Resources;
using System.Reflection;

using Rhino;
using Rhino.Commands;

[CommandStyle(Style.ScriptRunner)]
[System.Runtime.InteropServices.Guid("93fb0bd6-df46-7090-9145-94a748bcb2e5")]
public class Command_mcsVisibilityAnnotationTextLeader : Rhino.Commands.Command
{
  private string m_script;

  public override string EnglishName
  {
    get { return "mcsVisibilityAnnotationTextLeader"; }
  }

  protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();
     
    // A missing entry returns Failure and leaves m_script null, so the next run tries the lookup
    // again.
    if( m_script == null )
    {
      System.Resources.ResourceManager resManager =
      new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      
      m_script = resManager.GetString("mcsVisibilityAnnotationTextLeader");

      if (m_script == null)
      {
        RhinoApp.WriteLine("The script code for {0} could not be retrieved from the plugin resources.", EnglishName);
        return Rhino.Commands.Result.Failure;
      }
      m_script = DecryptString(m_script);
      m_script = string.Format("-_RunScript ({0})", m_script);
    }

    if (RhinoApp.RunScript(m_script, false))
      return Rhino.Commands.Result.Success;

    return Rhino.Commands.Result.Cancel;
  }
  string DecryptString(string text)
  {
    if (null == text)
      throw new ArgumentNullException("text");

    if (0 == text.Length)
      return string.Empty;

    byte[] bytes = System.Convert.FromBase64String(text);

    var rm = new RijndaelManaged();
    rm.KeySize = 128;
    rm.BlockSize = 128;
    var pwd = new Guid("93fb0bd6-df46-7090-9145-94a748bcb2e5");
    // Key and IV are both the 16 bytes of this Guid, which matches the 128-bit key and block
    // sizes.
    rm.Key = pwd.ToByteArray();
    rm.IV = pwd.ToByteArray();
    rm.Mode = CipherMode.CBC;
    rm.Padding = PaddingMode.PKCS7;
    var dec = rm.CreateDecryptor();
    // PKCS7 pads a 20-byte plaintext to 32 bytes by adding twelve 0x0C bytes, and
    // TransformFinalBlock strips them again.
    byte[] decrypted = dec.TransformFinalBlock(bytes, 0, bytes.Length);
    return Encoding.UTF8.GetString(decrypted);
  }
}
