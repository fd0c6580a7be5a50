/*
 * Holds one row of IP scan results for a device: its address, MAC, maker, name, the reachability
 * of several ports and a brush. Every property is a plain pass-through to its backing field, and
 * setters only store the value and run nothing else, so no code here reacts to a change.
 */
using System.Windows.Media;

namespace Network
{
   /// <summary>
   /// IPスキャンの結果
   /// </summary>
   public class DataIPScanner : ViewModelBase
   {
      private int _id;
      /// <summary>
      /// ICのID
      /// </summary>
      public int ID
      {
         get => _id;
         set => _id = value;
      }

      /// <summary>
      /// Stored as text; nothing here checks its format.
      /// </summary>
      string _ipAddress;
      /// <summary>
      /// ICのIPアドレス
      /// </summary>
      public string IPAddress
      {
         get => _ipAddress;
         set => _ipAddress = value;
      }

      string _macAddress;
      /// <summary>
      /// ICのMACアドレス
      /// </summary>
      public string MacAddress
      {
         get => _macAddress;
         set => _macAddress = value;
      }

      string _manufactor;
      /// <summary>
      /// ICの製作者
      /// </summary>
      public string Manufactor
      {
         get => _manufactor;
         set => _manufactor = value;
      }

      string _name;
      /// <summary>
      /// ICの名前
      /// </summary>
      public string Name
      {
         get => _name;
         set => _name = value;
      }

      /// <summary>
      /// Nullable, so each port flag has three states; null stays distinct from false and callers
      /// must handle it.
      /// </summary>
      bool? _httpExist;
      /// <summary>
      /// HTTPアクセスできるポートの有無
      /// </summary>
      public bool? HttpExist
      {
         get => _httpExist;
         set => _httpExist = value;
      }

      bool? _httpsExist;
      /// <summary>
      /// HTTPSアクセスできるポートの有無
      /// </summary>
      public bool? HttpsExist
      {
         get => _httpsExist;
         set => _httpsExist = value;
      }

      bool? _rtspExist;
      /// <summary>
      /// RTSPアクセスできるポートの有無
      /// </summary>
      public bool? RtspExist
      {
         get => _rtspExist;
         set => _rtspExist = value;
      }

      /// <summary>
      /// Unlike the HTTP, HTTPS and RTSP flags, the two user-defined port results are strings
      /// rather than bool?, so their content is whatever the assigning code puts there.
      /// </summary>
      string _userdefined1Exist;
      /// <summary>
      /// ユーザ定義のポート1のアクセスの有無
      /// </summary>
      public string Userdefined1Exist
      {
         get => _userdefined1Exist;
         set => _userdefined1Exist = value;
      }

      string _userdefined2Exist;
      /// <summary>
      /// ユーザ定義のポート2のアクセスの有無
      /// </summary>
      public string Userdefined2Exist
      {
         get => _userdefined2Exist;
         set => _userdefined2Exist = value;
      }

      /// <summary>
      /// A WPF Brush from System.Windows.Media, stored as given.
      /// </summary>
      Brush _color;
      /// <summary>
      /// ポートによって
      /// </summary>
      public Brush Color
      {
         get => _color;
         set => _color = value;
      }
   }
}
