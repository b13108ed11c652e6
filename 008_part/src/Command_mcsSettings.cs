/*
 * Makes an encrypted, embedded script callable as a Rhino command. The first run retrieves the
 * Base64 text named after the command, decrypts it with AES-128 in CBC mode and caches it as a
 * -_RunScript macro. Later runs skip straight to RhinoApp.RunScript.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.Runtime;
using Rhino.DocObjects.Tables;

using RhinoMath = Rhino.RhinoMath;

  /// <summary>
  /// ScriptRunner style lets RunCommand invoke RhinoApp.RunScript. This Guid is also the decryption
  /// key in DecryptString.
  /// </summary>
  [
  System.Runtime.InteropServices.Guid("A13EFA52-90D5-62E2-3C26-7AAC08B5803B"),
  CommandStyle(Style.ScriptRunner)
  ]
  public class Command_mcsSettings : Command
  {
    /// <summary>
    /// Stays null until a resource entry is found; after that, the cached macro is reused on every
    /// run.
    /// </summary>
    private string m_script = null;

    public override string EnglishName
    {
      get
      {
        return "mcsSettings";
      }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      CompilerPlugin.LoadLibraries();

      if (m_script == null)
      {
        System.Resources.ResourceManager resources = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
        m_script = resources.GetString("mcsSettings");
        if (m_script == null )
        {
          RhinoApp.WriteLine("The script code for {0} could not be retrieved from the plugin resources.", EnglishName);
          return Result.Failure;
        }
        m_script = DecryptString(m_script);
        // For example, decrypted text S becomes -_RunScript (S). The dash runs it without dialogs,
        // and the underscore forces the English command name.
        m_script = string.Format("-_RunScript ({0})", m_script);
      }

      if (RhinoApp.RunScript(m_script, false))
        return Result.Success;
      return Result.Cancel;
    }

    private string DecryptString(string text)
    {
      if (text == null) throw new ArgumentNullException("text");
      if (text.Length == 0) return string.Empty;
      byte[] cipherBytes = Convert.FromBase64String(text);
      RijndaelManaged rijndaelCipher = new RijndaelManaged();
      rijndaelCipher.KeySize = 128;
      rijndaelCipher.BlockSize = 128;
      Guid clsid = new Guid("A13EFA52-90D5-62E2-3C26-7AAC08B5803B");
      // Guid.ToByteArray supplies exactly the 16 bytes a 128-bit key needs, and the same bytes are
      // reused as the IV.
      rijndaelCipher.Key = clsid.ToByteArray();
      rijndaelCipher.IV = clsid.ToByteArray();
      rijndaelCipher.Mode = System.Security.Cryptography.CipherMode.CBC;
      rijndaelCipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
      System.Security.Cryptography.ICryptoTransform transform = rijndaelCipher.CreateDecryptor();
      byte[] plainBytes = transform.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
      return UTF8Encoding.UTF8.GetString(plainBytes);
    }
  }
