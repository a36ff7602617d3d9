/*
 * Decides, when a BarCodeWriter is built, whether the writer runs licensed, unlicensed, expired or
 * in demo mode, and supplies the unit conversions and bitmap setup that drawing code calls
 * afterwards. The constructor first requires an open window whose title passes FindWindow5. It
 * then reads a license folder from the registry and derives a machine identity from the boot
 * disk's model and serial through WMI. Keys built from that identity are compared with values
 * stored under the current user's registry key. Dated tokens kept there are written by
 * BuildRemoteToken with EncodeDate and read back by ParseRemoteDate with DecodeDate, so each pair
 * must stay exact inverses. When no stored key decides the state, a license assembly in the folder
 * is loaded by reflection, and its status decides which keys are written back; the conversion
 * methods share CustomDpi, which overrides the Graphics resolution in several of them.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Management;
using System.Reflection;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Postal.BarCode
{

    //=============================================================================
/// <summary>
/// 共通クラス(Ver２．１以降) 
/// </summary>
//=============================================================================
    internal class BarCodeWriter
    {
        //============================
        //定数定義
        //============================
        private const string CalcDBNAME = "Bnet";
        /// <summary>
        /// Both registry locations use the same subkey path. The constructor searches it under
        /// ClassesRoot first, then under CurrentUser, and it also reads and writes the Remote,
        /// Remote2 and Remote3 values under CurrentUser.
        /// </summary>
        private const string REGFOLDER_CLASSES = @"Software\Pelrira@Office\Bnet";
        private const string REGFOLDER_USER = @"Software\Pelrira@Office\Bnet";
        /// <summary>
        /// Name of the registry value holding the license folder path.
        /// </summary>
        private const string REGFILENAME = "Path";
        private const string QR_DATA_NAMESPACE = "Pelrira.BarCode.QR_DATA";
        //*****************************
        //　
        //*****************************
        internal bool IsUnlicensed = false;
        /// <summary>
        /// Only one constructor branch assigns this field, and it sets it to false; nothing here
        /// sets it to true.
        /// </summary>
        internal bool IsSuspended = false;
        /// <summary>
        /// Output resolution in dots per inch. When above zero it replaces the Graphics DpiY or
        /// page unit in several conversions. The GraphicsUnit-only overloads rely on it alone, so
        /// they return 0 for non-pixel units while it is 0.
        /// </summary>
        internal float CustomDpi = 0;
        /// <summary>
        /// Folder taken from the registry Path value, ending in a backslash when non-empty, so
        /// license file names are appended to it directly.
        /// </summary>
        internal string LicenseFolder = "";
        /// <summary>
        /// Set when a stored or loaded license date plus six months lies before the current time.
        /// </summary>
        internal bool IsExpired = false;
        internal bool IsDemo = false;

        /// <summary>
        /// Extra width in the caller's unit, converted to pixels and added to the width of each
        /// bitmap made by CreateBitmap.
        /// </summary>
        internal float ExtraWidth = 0;
        //============================
        //コンストラクタ
        //============================
        internal BarCodeWriter()
        {
            // Holds the result of LicenseStatus from the loaded license assembly. Above 0 marks
            // this machine unlicensed, 0 marks it licensed and writes keys, and -1 or any other
            // value marks it licensed without registry writes.
            int iSiteStatus;

	        //VB用のライセンスチェック
	        if (!CheckLicenseDate()){
		        // No window passed the title test, so the rest of the check is skipped and the
		        // writer stays unlicensed.
		        this.IsUnlicensed = true;
		        return;
	        }

            //ライセンス
            RegistryKey[] keyUsers = { Registry.ClassesRoot.OpenSubKey(REGFOLDER_CLASSES, false), Registry.CurrentUser.OpenSubKey(REGFOLDER_USER, false) };

            // Searches the two keys in order. The first one with a Path value wins even if that
            // value is empty, because the break follows in either case.
            for (int i = 0; i < 2; i++)
            {
                RegistryKey regUser = keyUsers[i];
                if (null != regUser)
                {
                    if (null != regUser.GetValue(REGFILENAME))
                    {
                        LicenseFolder = (string)regUser.GetValue(REGFILENAME);
                        if (null != LicenseFolder && LicenseFolder != "")
                        {
                            // A backslash is appended so that file names can be joined directly
                            // onto the folder, as in LicenseFolder + "Pelrira.License.exe".
                            if (LicenseFolder.Substring(LicenseFolder.Length - 1, 1) != @"\")
                            {
                                LicenseFolder += @"\"; //末尾に\がない場合は、付加する
                            }
                            // Only the key that supplied a non-empty folder is closed here; other
                            // opened keys are not closed in this loop.
                            regUser.Close();
                        }
                        break;
                    }
                   

                }
            }
            // Guarantees LicenseFolder is non-null for the File.Exists concatenations below.
            if (LicenseFolder == null)
            {
                LicenseFolder = "";
            }

            // licensePath is filled from whichever license file is found, with the .exe preferred
            // over the .dll.
            string licensePath = "";
		    string baseModelName = "";
		    string baseSerial = "";
		
            try
            {
	            // Fills the model and serial by reference. A null WMI property raises
	            // NullReferenceException from ToString, which is treated as an unlicensed machine.
	            GetDiskSerial (ref baseModelName,ref baseSerial);
            }
            catch (NullReferenceException)
            {
                IsUnlicensed = true;
                return;
            }
	
	        //VIRTUAL PCの場合
	        if (	baseModelName.IndexOf ("Virtual HD ATA Device")>=0){
		        // A disk model naming the virtual machine disk device ends the check as
		        // unlicensed.
		        IsUnlicensed = true;
		        return;
	        }

	
	        //ライセンスファイルの場所を指定
            RegistryKey regUser1 = Registry.CurrentUser.OpenSubKey(REGFOLDER_CLASSES,true);
	        if (null !=regUser1) {
		        // Remote is compared against three keys derived from the same disk identity, and
		        // each match ends the constructor.
		        string remote= (string ) regUser1.GetValue ("Remote");
		        // Matches the key written when LicenseStatus was positive, so the machine stays
		        // unlicensed without loading the license assembly again.
		        if (remote ==BuildMachineKey (baseModelName,baseSerial)){
			        IsUnlicensed=true;
			        this.IsSuspended =false;
			        return;
		        }else if (remote == BuildMachineKeyAlt (baseModelName,baseSerial)){
            	   this.IsUnlicensed=false;

                   string rev3 ="";
                   try 
                   {
                       // Remote3 holds the dated token from BuildRemoteToken; an empty value means
                       // no token has been written yet.
                       rev3 = (string)regUser1.GetValue ("Remote3");
                   }
                   catch
                   {
                   }
                   //返却版ライセンスかどうかのチェック
                   if (rev3 == null || rev3 =="")
                   {
                       //初回は必ず処理するが、２回目以降はライセンスの期限チェックをして、期限切れの場合はアウト
                       string CurDate = System.DateTime.Now.ToString("yyyy/MM/dd");

                       // CurDate starts as today's date, so if the assembly cannot report a date,
                       // the check below passes and a token for today is written. With neither
                       // license file present, the constructor returns with IsUnlicensed false and
                       // no token written.
                       if (System.IO.File.Exists(LicenseFolder + "Pelrira.License.exe"))
                       {
                           licensePath = LicenseFolder + "Pelrira.License.exe";
                       }
                       else if (System.IO.File.Exists(LicenseFolder + "Pelrira.License.dll"))
                       {
                           licensePath = LicenseFolder + "Pelrira.License.dll";
                       }
                       else
                       {
                           return;
                       }

                       try
                       {

                           // The module name passed to GetModule is the file name after the last
                           // backslash of licensePath.
                           string[] temp1 = licensePath.Split('\\');
                           string ver = temp1[temp1.Length - 1];
                           Assembly assm = Assembly.LoadFrom(licensePath);
                           Module loadMod = assm.GetModule(ver);
                           Type pubType = loadMod.GetType("Pelrira.Util.License");
                           // The license type is built with CalcDBNAME as its single constructor
                           // argument, then GetLicenseDate is invoked. Any failure in loading,
                           // lookup or invocation is swallowed, and CurDate keeps today's date.
                           object Obj = Activator.CreateInstance(pubType, BindingFlags.CreateInstance, null, new object[] { CalcDBNAME }, null);
                           System.Reflection.MethodInfo PelriraCalc = pubType.GetMethod("GetLicenseDate");
                           object NcObj = PelriraCalc.Invoke(Obj, null);
                           CurDate = Convert.ToString(NcObj);
                       }
                       catch 
                       {
                       }


                       // A license date whose six-month mark has already passed sets IsExpired. A
                       // more recent one leads to writing a fresh Remote3 token instead.
                       if (Convert.ToDateTime(CurDate).AddMonths(6) < System.DateTime.Now)
                       {
                           //期限切れの場合は、再登録を促すメッセージを表示する
                           this.IsExpired = true;
                           
                           regUser1.Close();
                           return;
                       }
                       else
                       {

                           regUser1.Close();
                           //返却版ライセンス処理
                           string Encode = BuildRemoteToken(System.DateTime.Now, remote);

                           RegistryKey key = Registry.CurrentUser.CreateSubKey(REGFOLDER_CLASSES);
                           key.SetValue("Remote3", (object)Encode);
                           key.Close();
                           return;
                       }
                   }
                   //返却版ライセンスのチェック
                   else if (ParseRemoteDate(remote, rev3).AddMonths(6) < System.DateTime.Now)
                   {
                       //期限切れの場合は、再登録を促すメッセージを表示する
                       this.IsExpired = true;
                   }

                   // In the token branch, ParseRemoteDate receives Remote first and the token
                   // second. A mismatched or undecodable token yields an early sentinel date,
                   // which always counts as expired.
                   regUser1.Close();

                   return;		        
		        }else if (remote == BuildMachineKey (baseModelName,baseSerial)+"6"){
                    //6ヶ月拠点版ライセンス
                    this.IsDemo = true;
                    // Remote equal to the first key with a trailing 6 marks demo mode; this method
                    // never writes that form.
                    return;
                }
	        }
        	
	        try 
	        {
		        // regUser1 can be null here; Close then throws NullReferenceException, which the
		        // empty catch absorbs.
		        regUser1.Close();
	        }
	        catch 
	        {
	        }

	        //*****************************
	        //登録ライセンスの確認
	        //*****************************
	
            if (System.IO.File.Exists(LicenseFolder + "Pelrira.License.exe"))
            {
                licensePath = LicenseFolder + "Pelrira.License.exe";
            }
            else if (System.IO.File.Exists(LicenseFolder + "Pelrira.License.dll"))
            {
                licensePath = LicenseFolder + "Pelrira.License.dll"; 
            }
            else
            {
                return;
            }

            // Unlike the Remote3 path, loading and invoking the assembly here has no try, so any
            // failure propagates out of the constructor.
            string[] temp2 = licensePath.Split('\\');
            string ver2 = temp2[temp2.Length - 1];
            Assembly assm2 = Assembly.LoadFrom(licensePath);
            Module loadMod2 = assm2.GetModule(ver2);
            Type pubType2 = loadMod2.GetType("Pelrira.Util.License");
            object Obj2 = Activator.CreateInstance(pubType2, BindingFlags.CreateInstance, null, new object[] { CalcDBNAME }, null);
            System.Reflection.MethodInfo PelriraCalc2 = pubType2.GetMethod("LicenseStatus");
            object NcObj2 = PelriraCalc2.Invoke(Obj2, null);
            // Convert.ToInt32 turns a null result into 0, which takes the licensed branch.
            iSiteStatus = Convert.ToInt32 (NcObj2);


            if (iSiteStatus > 0)
            {
                this.IsUnlicensed = true;

                string Hostname3 = BuildMachineKey(baseModelName, baseSerial);
                // Builds a 16-character value from fixed fragments and the two-character pieces at
                // offsets 2 and 4 of the machine key. The same shape is tested on the existing
                // Remote2 below.
                string Hostname7 = "452" + Hostname3.Substring(2, 2) + "87A15b" + Hostname3.Substring(4, 2) + "047"; ;

                RegistryKey key3 = Registry.CurrentUser.CreateSubKey(REGFOLDER_CLASSES);
                // Read before Remote is overwritten. Remote2 is replaced only when its current
                // value already has that 16-character shape, with the fixed fragments at offsets
                // 0, 5 and 13.
                string rev7 = (string)key3.GetValue("Remote2");

                key3.SetValue("Remote", (object)Hostname3);

                //７桁目以降が変わらないものの場合は、６ヶ月版に切り替える
                if (rev7 != null && rev7.Length == 16 && rev7.Substring(0, 3) == "452" && rev7.Substring(5, 6) == "87A15b" && rev7.Substring(13) == "047")
                {
                    key3.SetValue("Remote2", (object)Hostname7);
                }

                key3.Close();
            }
            else if (iSiteStatus == 0)
            {
                this.IsUnlicensed = false;

                // The licensed branch stores the alternate key, which later runs match at the
                // Remote comparison, and it rewrites Remote2 unconditionally.
                string Hostname4 = BuildMachineKeyAlt(baseModelName, baseSerial);
                string Hostname8 = "452" + Hostname4.Substring(2, 2) + "87A15b" + Hostname4.Substring(4, 2) + "047"; ;

                RegistryKey key3 = Registry.CurrentUser.CreateSubKey(REGFOLDER_CLASSES);
                key3.SetValue("Remote", (object)Hostname4);
                key3.SetValue("Remote2", (object)Hostname8);
                key3.Close();
            }
            else if (iSiteStatus == -1)
            {
                //サイトライセンス以外
                this.IsUnlicensed = false;
            }
            else
            {
                //６ヶ月版ライセンス
                this.IsUnlicensed = false;
            }
			
		}

        /// <summary>
        /// Reads the yyMMdd digits as a number, multiplies it by ai and swaps each decimal digit of
        /// the product for a letter group. No group contains a digit, so later replacements never
        /// touch earlier output. Example: with ai 95, a value of 100000 becomes 9500000 before
        /// substitution.
        /// </summary>
        public static string EncodeDate (DateTime upDate1,long ai)
        {
            string curDate;

            curDate = (long.Parse(upDate1.ToString ("yyMMdd"))  * ai).ToString();

            curDate = curDate.Replace ("0","ZC");
            curDate = curDate.Replace ("1","KS");
            curDate = curDate.Replace ("2","D");
            curDate = curDate.Replace ("3","H");
            curDate = curDate.Replace ("4","MB");
            curDate = curDate.Replace ("5","XQ");
            curDate = curDate.Replace ("6","G");
            curDate = curDate.Replace ("7","P");
            curDate = curDate.Replace ("8","A");
            curDate = curDate.Replace ("9","W");

            return curDate;
        }

        /// <summary>
        /// Inverse of EncodeDate. Letter groups become digits again, and the two-letter and
        /// one-letter groups share no letters, so the order among them is irrelevant. The number is
        /// divided by ai, and its first six digits are read as yy, MM and dd in the 2000s. Text
        /// that is not a long throws FormatException.
        /// </summary>
        public static System.DateTime DecodeDate(string upDate1,long ai)
        {
        	
	        string curDate;
        	
	        curDate =upDate1;

            curDate = curDate.Replace("ZC", "0");
            curDate = curDate.Replace("KS", "1");
            curDate = curDate.Replace("D", "2");
            curDate = curDate.Replace("H", "3");
            curDate = curDate.Replace("MB", "4");
            curDate = curDate.Replace("XQ", "5");
            curDate = curDate.Replace("G", "6");
            curDate = curDate.Replace("P", "7");
            curDate = curDate.Replace("A", "8");
            curDate = curDate.Replace("W", "9");

	        curDate = (long.Parse (curDate)  / ai ).ToString ();

            DateTime curDate4 = Convert.ToDateTime ( "20" +  curDate.Substring(0, 2) + "/" + curDate.Substring(2, 2) + "/" + curDate.Substring(4, 2));
	        return curDate4 ;
			
		}
        //============================
        //リモート用　チェック関数
        //============================
        public static string BuildRemoteToken(System.DateTime upDate1, string upDate2)
        {
            string upDt;
            string part4;

            upDt = EncodeDate (upDate1,95 );

            //4文字をずらす
            part4 = upDt.Substring(3, 1) + upDate2.Substring(2, 1) + upDt.Substring(0, 3) + upDate2.Substring(0, 1) + upDt.Substring(4);
            
        	return part4 ;
        }

        //============================
        //リモート用　日付抽出
        //============================
        public static System.DateTime ParseRemoteDate(string upDate1, string remote1)
        {
            string curDate;
            string LicSS;
            string LicS;

            LicSS = remote1.Substring(1, 1);
            LicS =remote1.Substring(5, 1);


            //ちゃんとしたライセンス文字になっていない場合はあうと
            if (upDate1.Substring(2, 1) != LicSS)
            {
                return Convert.ToDateTime("1980/1/1");
            }

            //ファーストネーム違いはあうと
            if (upDate1.Substring(0, 1) != LicS)
            {
                return Convert.ToDateTime("1980/1/2");
            }

            //ライセンス文字列から日タイトなるように文字列を再生成
            curDate = remote1.Substring(2, 3) + remote1.Substring(0, 1) + remote1.Substring(6);

            try
            {
                return DecodeDate(curDate, 95);

            }
            catch
            {
                return Convert.ToDateTime("1980/1/3");
            }

        }




        
        //============================
        //開発環境ウィンドウのチェック
        //============================
		private bool CheckLicenseDate ()
		{
			//*****************************
			//セキュリティチェック
			//*****************************
            if (FindWindow("ALL")) return (true);

            // Reached when no main window title passes FindWindow5 with the argument ALL; the
            // constructor then marks the writer unlicensed.
            return (false); ;
			
		}

        //============================
        //ウィンドウチェック
        //============================
        private static bool FindWindow5(string upYear, string WinName)
        {
            // ALL and any year other than 2003 take the else branch. Both branches accept a title
            // containing Microsoft Visual that lacks the exact substring Runitime, so the year
            // does not change the result.
            if (upYear == "2003")
            {
                if (WinName.IndexOf("Microsoft Visual", 0) != -1)
                {
                    if (WinName.IndexOf("Runitime", 0) == -1)
                    {
                        return true;
                    }
                }

            }
            else
            {
                if (WinName.IndexOf("Microsoft Visual", 0) != -1)
                {
                    if (WinName.IndexOf("Microsoft Visual", 0) != -1)
                    {
                        if (WinName.IndexOf("Runitime", 0) == -1)
                        {
                            return true;
                        }
                    }


                }
            }
            return false;
        }

        //============================
        //ウィンドウチェック
        //============================
        private bool FindWindow(string WinName)
        {
            Process[] procs = null;
            
                // Only processes with a main window handle are examined, and the first title that
                // passes FindWindow5 ends the scan with true.
                procs = Process.GetProcesses();
                foreach (Process proc in procs)
                {
                    if ((IntPtr.Zero != proc.MainWindowHandle ))
                    {
                        string title = proc.MainWindowTitle;
                        if (FindWindow5(WinName, title ))
                        {
                            return true;
                        }
                    }
                    
                }
            
		    return false;   
			
		}
             

        //============================
        //ハードディスクのモデルとシリアルを取得
        //============================
        internal string GetDiskSerial(ref string x, ref string cls)
        {

            string strHDD = "";

            // Finds the boot disk from the operating system Name, reading only the single
            // character after Harddisk, so disk 10 reads as 1. A character that does not convert
            // leaves the index at 0.
            System.Management.ManagementObjectSearcher query = new ManagementObjectSearcher("Select * from Win32_OperatingSystem");
            string w ="";
            Int32 HDindex ;



            // With several operating system entries, the last Name is kept.
            foreach (ManagementObject mo in query.Get()) w = mo["Name"].ToString();

            HDindex = 0;
            try
            {
                //HD番号を取得
                Int32 H;
                H = w.IndexOf("Harddisk") + 8;
                HDindex = Convert.ToInt16(w.Substring(H, 1));
            }
            catch 
            {
            }
            



            // Model and serial come from the drive with that index and its related physical media.
            // With several media the last is kept; with none, the ref arguments keep their
            // incoming values.
            query = new ManagementObjectSearcher(@"SELECT * FROM Win32_DiskDrive WHERE Index=" + HDindex.ToString());
            foreach (ManagementObject mo in query.Get())
            {
                foreach (ManagementObject o in mo.GetRelated("Win32_PhysicalMedia"))
                {
                    x = mo["Model"].ToString().Trim();
                    cls = o["SerialNumber"].ToString().Trim();
                }
            }

            //*****************************
            //各値から特殊値を作る
            //*****************************
            strHDD = x;
            // Returns the model, a hyphen, then the serial, leaving out the hyphen when the model
            // is empty. The constructor ignores this return value and uses the ref outputs.
            if ((strHDD.Length > 0))
            {
                strHDD = strHDD + "-";
            }
            strHDD = strHDD + cls;

            return strHDD;
        }


        //============================
        //ハードディスクのモデルとシリアルからマシンキーを生成
        //============================
        internal string BuildMachineKey (string baseModelName,string baseSerial)
        {
            // Wraps the trimmed model, with 0 replaced by 9, and the trimmed serial, with A
            // replaced by 0 and 2 by 3, in fixed fragments. These replacements merge characters,
            // so distinct disks can share a key.
            string HDD = ""; string HDD1 = ""; string HDD2 = "";
            HDD1 = "TbQ" + baseModelName.Trim().Replace("0", "9") + "4sW";
            HDD2 = "D5h6Y" +baseSerial.Trim().Replace("A", "0").Replace("2", "3");

        	HDD =HDD1;

        	HDD +=HDD2 ;
        	
        	return HDD ;
        	
        	
        }

        //============================
        //ハードディスクのモデルとシリアルからマシンキーを生成
        //============================
        internal string BuildMachineKeyAlt(string baseModelName, string baseSerial)
        {
            // Differs from BuildMachineKey in fragments and replacements, so Remote can tell the
            // unlicensed state from the licensed one. The model replaces 3 with 9 before 2 with 3,
            // so an original 2 ends as 3, not 9.
            string HDD = ""; string HDD1 = ""; string HDD2 = "";
            HDD1 = "TbQHJK" + baseModelName.ToString().Trim().Replace("3", "9").Replace("2", "3") + "3dWNj1";
            HDD2 = "D5h6YHJ01" + baseSerial.ToString().Trim().Replace("Z", "0").Replace("3", "2");

            HDD = HDD1;

            HDD += HDD2;

            return HDD;


        }





        //============================
        //ローカルマシン用　ハードディスクからマシンキーを生成
        //============================
        internal string GetMachineKey()
        {

            // Same disk lookup as GetDiskSerial, but without a try around the disk number, so a
            // missing Harddisk text throws here. The parts match BuildMachineKey but are joined by
            // a hyphen, and the result is empty when no media is found.
            string strHDD = "";

            System.Management.ManagementObjectSearcher query = new ManagementObjectSearcher("Select * from Win32_OperatingSystem");
            string w ;
            string modelPart = "";
            string c = "";
            Int32 HDindex ;        	
        	

            w = "";
            foreach (ManagementObject mo in query.Get()) w = mo["Name"].ToString();
            //HD番号を取得
            Int32 H;
            H = w.IndexOf("Harddisk") + 8;
            HDindex = Convert.ToInt16(w.Substring(H, 1));




            query = new ManagementObjectSearcher(@"SELECT * FROM Win32_DiskDrive WHERE Index=" + HDindex.ToString());
            foreach (ManagementObject mo in query.Get())
            {
                foreach (ManagementObject o in mo.GetRelated("Win32_PhysicalMedia"))
                {
                    modelPart = "TbQ" + mo["Model"].ToString().Trim().Replace("0", "9") + "4sW";
                    c = "D5h6Y" + o["SerialNumber"].ToString().Trim().Replace("A", "0").Replace("2", "3");
                }
            }

            //*****************************
            //各値から特殊値を作る
            //*****************************
            strHDD = modelPart;
            if ((strHDD.Length > 0))
            {
                strHDD = strHDD + "-";
            }
            strHDD = strHDD + c;

            return strHDD;
        }


        /// <summary>
        /// NumberStyles.None accepts digits only, with no sign, decimal point or whitespace, and an
        /// empty string gives false. Example: 123 is true, while -1 and 1.5 are false.
        /// </summary>
        internal bool IsNumeric(string str)
        {
            double result;
            return double.TryParse(str, System.Globalization.NumberStyles.None, null, out result);
        }
        /// <summary>
        /// Converts through ToString, so a null argument throws NullReferenceException.
        /// </summary>
        internal bool IsNumeric(object expression)
        {
           return IsNumeric(expression.ToString());
        }
        //============================
        //
        //============================
        internal Matrix CreateRotationMatrix(float angle, float x, float y, float h)
        {

            //*****************************
            // 回転の為のマトリクスを計算
            //*****************************

            Matrix RotationMatrix = new Matrix();
            // The pivot is (x, y + h), the bottom edge at x when y is the top; RotateAt turns by
            // angle degrees around it.
            PointF p = new PointF(x, (float )(y + h));

            RotationMatrix.RotateAt(angle, p);

            return (RotationMatrix);


        }

        //============================
        //
        //============================
        internal float CmToPageUnits(Graphics g, float pValue)
        {
            // Converts centimeters through inches. A positive CustomDpi takes precedence over
            // PageUnit and returns dots. Millimeter multiplies the centimeters by 10 directly, and
            // World or any unlisted unit gives 0. Example: 2.54 cm with PageUnit Point is 1 inch,
            // giving 72.
            float rWk;

            rWk = pValue / 2.54f;

            if (CustomDpi > 0)
            {
                return (rWk * CustomDpi);
            }
            else if (g.PageUnit == GraphicsUnit.Display) return rWk * 100f;
            else if (g.PageUnit == GraphicsUnit.Document) return rWk * 300f;
            else if (g.PageUnit == GraphicsUnit.Inch) return rWk;
            else if (g.PageUnit == GraphicsUnit.Millimeter) return pValue * 10f; 
            else if (g.PageUnit == GraphicsUnit.Point) return rWk * 72f;
            else if (g.PageUnit == GraphicsUnit.Pixel) return rWk * g.DpiY;

            return 0;
        }
        //============================
        //
        //============================
        internal float CmToPageUnits(System.Drawing.GraphicsUnit Dist, float Src)
        {
            // Same table keyed by an explicit unit. Pixel uses CustomDpi alone, so it returns 0
            // while CustomDpi is 0.
            float rWk;

            rWk = Src / 2.54f;

            if (Dist == GraphicsUnit.Display) return rWk * 100f;
            else if (Dist == GraphicsUnit.Document) return rWk * 300f;
            else if (Dist == GraphicsUnit.Inch) return rWk;
            else if (Dist == GraphicsUnit.Millimeter) return Src * 10f; 
            else if (Dist == GraphicsUnit.Point) return rWk * 72f;
            else if (Dist == GraphicsUnit.Pixel) return rWk * CustomDpi;

            return 0;
        }

        //============================
        //
        //============================
        internal float CmToPoints(float pValue)
        {
            // Example: 1 cm is 1 / 2.54 inch times 72, about 28.35 points.
            return CmToPageUnits(GraphicsUnit.Point, pValue);
        }
        //============================
        //
        //============================
        internal float PageUnitsToCm(Graphics g, float pValue)
        {
            // Divides by the page units per centimeter, such as 39.37 display units or 28.35
            // points. Pixel divides by DpiY over 2.54, and CustomDpi is not consulted.
            if (g.PageUnit == GraphicsUnit.Display) return pValue / 39.37008f;
            else if (g.PageUnit == GraphicsUnit.Document) return pValue / 118.11024f;
            else if (g.PageUnit == GraphicsUnit.Inch) return pValue / 0.39370078f;
            else if (g.PageUnit == GraphicsUnit.Millimeter) return pValue / 10f;
            else if (g.PageUnit == GraphicsUnit.Point) return pValue / 28.346457f;
            else if (g.PageUnit == GraphicsUnit.Pixel) return pValue / (g.DpiY / 2.54f);

            return 0;
        }
        //============================
        //
        //============================
        internal float PointsToPageUnits(Graphics g, float pValue)
        {
            // Converts points to inches first. Example: 36 points is 0.5 inch, giving 48 pixels at
            // DpiY 96 or 150 with CustomDpi 300. A positive CustomDpi returns before g is read,
            // which lets CreateBitmap pass null.
            float rWk = pValue / 72f;

            if (CustomDpi > 0)
            {
                return rWk * CustomDpi;
            }
            else if (g.PageUnit == GraphicsUnit.Display) return rWk * 100f;
            else if (g.PageUnit == GraphicsUnit.Document) return rWk * 300f;
            else if (g.PageUnit == GraphicsUnit.Inch) return rWk;
            else if (g.PageUnit == GraphicsUnit.Millimeter) return rWk * 25.4f;
            else if (g.PageUnit == GraphicsUnit.Point) return pValue;
            else if (g.PageUnit == GraphicsUnit.Pixel) return rWk * g.DpiY;

            return 0;
        }
        //============================
        //
        //============================
        internal float PageUnitsToPixels(Graphics g, float pValue)
        {
            // dpi falls back to g.DpiY when CustomDpi is 0. Example: PageUnit Millimeter with 25.4
            // at dpi 300 gives 300 pixels.
            float dpi;
            if (CustomDpi > 0)
            {
                dpi = CustomDpi;
            }
            else
            {
                dpi = g.DpiY;
            }

            if (g.PageUnit == GraphicsUnit.Display) return (dpi / 100) * pValue;
            else if (g.PageUnit == GraphicsUnit.Document) return (dpi / 300) * pValue;
            else if (g.PageUnit == GraphicsUnit.Inch) return dpi * pValue;
            else if (g.PageUnit == GraphicsUnit.Millimeter) return (dpi / 25.4f) * pValue;
            else if (g.PageUnit == GraphicsUnit.Point) return (dpi / 72) * pValue;
            else if (g.PageUnit == GraphicsUnit.Pixel) return pValue;

            return 0;
        }
        //============================
        //
        //============================
        internal float PageUnitsToPixels(GraphicsUnit Dist, float pValue)
        {
            // Uses CustomDpi only. With CustomDpi 0, every unit except Pixel gives 0, and an
            // unlisted unit gives 0 as well.
            if (Dist == GraphicsUnit.Display) return (CustomDpi / 100) * pValue;
            else if (Dist == GraphicsUnit.Document) return (CustomDpi / 300) * pValue;
            else if (Dist == GraphicsUnit.Inch) return CustomDpi * pValue;
            else if (Dist == GraphicsUnit.Millimeter) return (CustomDpi / 25.4f) * pValue;
            else if (Dist == GraphicsUnit.Point) return (CustomDpi / 72) * pValue;
            else if (Dist == GraphicsUnit.Pixel) return pValue;

            return 0;
        }
        //============================
        //
        //============================
        internal float PixelsToPageUnits(Graphics g, float pValue)
        {
            // Inverse of PageUnitsToPixels(Graphics), but it always uses DpiY and never CustomDpi.
            // Example: 150 pixels at DpiY 300 with PageUnit Inch gives 0.5.
            if (g.PageUnit == GraphicsUnit.Display) return pValue / (g.DpiY / 100f);
            else if (g.PageUnit == GraphicsUnit.Document) return pValue / (g.DpiY / 300f);
            else if (g.PageUnit == GraphicsUnit.Inch) return pValue / g.DpiY;
            else if (g.PageUnit == GraphicsUnit.Millimeter) return pValue / (g.DpiY / 25.4f);
            else if (g.PageUnit == GraphicsUnit.Point) return pValue / (g.DpiY / 72f);
            else if (g.PageUnit == GraphicsUnit.Pixel) return pValue;

            return 0;
        }

        //============================
        //
        //============================
        //グレースケールに変換するとき
        internal ImageAttributes CreateGrayscaleAttributes()
        {
            //変換行列を作成 
            System.Drawing.Imaging.ColorMatrix cm = new System.Drawing.Imaging.ColorMatrix(new float[][] { new float[]{0.299F, 0.299F, 0.299F, 0, 0},       
            new float[]{0.587F, 0.587F, 0.587F, 0, 0},       
            new float[]{0.114F, 0.114F, 0.114F, 0, 0},       
            new float[]{0, 0, 0, 1, 0},       
            new float[]{0, 0, 0, 0, 1}});

            // The matrix rows are the input channels. Each output red, green and blue becomes
            // 0.299 R + 0.587 G + 0.114 B, the standard luma weights, and alpha passes through.
            System.Drawing.Imaging.ImageAttributes ia = new System.Drawing.Imaging.ImageAttributes();
            ia.SetColorMatrix(cm);
            return ia;
        }

        //============================
        //
        //============================
        internal Graphics CreateBitmap(float pX, float pY, GraphicsUnit Unit, float dpi, bool Trancparent, Font pFont, ImageFormat pImageFormat, ref Bitmap BMP1)
        {
            // pX and pY are value parameters here, so the pixel sizes written back by the final
            // overload reach no caller.
            Graphics g1 = CreateBitmap(ref pX, ref pY, Unit, dpi, Trancparent, pFont, pImageFormat, ref BMP1);
            return g1;
        }
        //============================
        //
        //============================
        internal Graphics CreateBitmap(ref float pX, float pY, GraphicsUnit Unit, float dpi, bool Trancparent, Font pFont, ImageFormat pImageFormat, ref Bitmap BMP1)
        {
            // Forwards through the chain to the ten-argument CreateBitmap, which gets a zero
            // margin and one text line.
            return CreateBitmap(ref pX, ref pY, Unit, dpi, Trancparent, pFont, pImageFormat, ref BMP1);
        }

        //============================
        //
        //============================
        internal Graphics CreateBitmap(float pX, ref float pY, GraphicsUnit Unit, float dpi, bool Trancparent, Font pFont, ImageFormat pImageFormat, ref Bitmap BMP1)
        {
            return CreateBitmap(ref pX, ref pY, Unit, dpi, Trancparent, pFont, pImageFormat, ref BMP1);
        }

        //============================
        //
        //============================
        internal Graphics CreateBitmap(ref float pX, ref float pY, GraphicsUnit Unit, float dpi, bool Trancparent, Font pFont, ImageFormat pImageFormat, ref Bitmap BMP1)
        {
            float pMargin = 0;
            // Margin 0 and pLopp 1 are the defaults filled in for the final overload.
            return CreateBitmap(ref pMargin, ref pX, ref pY, Unit, dpi, Trancparent, pFont, 1, pImageFormat, ref BMP1);

        }

        //============================
        //
        //============================
        internal Graphics CreateBitmap(ref float pMargin, ref float pX, ref float pY, GraphicsUnit Unit, float dpi, bool Trancparent, Font pFont, ImageFormat pImageFormat, ref Bitmap BMP1)
        {
            // Keeps the caller's margin but fixes the text line count at 1.
            int Lopp = 1;

            return CreateBitmap(ref pMargin, ref pX , ref pY, Unit, dpi, Trancparent, pFont, Lopp, pImageFormat, ref BMP1 );
        }

        //============================
        //
        //============================
        internal Graphics CreateBitmap(ref float pX, ref float pY, GraphicsUnit Unit, float dpi, bool Trancparent, Font pFont, int pLopp, ImageFormat pImageFormat, ref Bitmap BMP1)
        {
            // Keeps the caller's line count with a zero margin.
            float pMargin = 0;
            return CreateBitmap(ref pMargin, ref pX, ref pY, Unit, dpi, Trancparent, pFont, pLopp, pImageFormat, ref BMP1);
        }


        internal Graphics CreateBitmap(ref float pMargin, ref float pX, ref float pY, GraphicsUnit DistUnit, float Scale, bool Trancparent, Font pFont, int pLopp, ImageFormat img, ref Bitmap tt)
        {
            int iWidth, iHeight, iMargin, iFont;
            // Sizes convert with PageUnitsToPixels(GraphicsUnit), which uses CustomDpi, not Scale.
            // Scale only sets the recorded resolution and, without CustomDpi, the font room.
            // Example: Millimeter 50 by 20 with CustomDpi 254 gives 500 by 200 pixels.
            iWidth = (int)PageUnitsToPixels(DistUnit, pX);
            iHeight = (int)PageUnitsToPixels(DistUnit, pY);
            iMargin = (int)PageUnitsToPixels(DistUnit, pMargin);
            iFont = 0;
            if (Trancparent && pFont != null )
            {
                // Font room is only added for transparent output, at Size points per line times
                // pLopp. Without a positive CustomDpi the bitmap resolution Scale is used.
                if (CustomDpi > 0)
                {
                    iFont = (int ) PointsToPageUnits(null , pFont.Size);
                }
                else
                {
                    // Example: a 12-point font at Scale 300 gives 50 pixels of room per line.
                    iFont = (int)(pFont.Size / 72f * Scale);
                }
            }

            // The bitmap is widened by ExtraWidth and made taller by iFont for each of the pLopp
            // lines; the values written back below exclude both additions.
            tt = new Bitmap(iWidth + (int)PageUnitsToPixels(DistUnit, ExtraWidth), iHeight + (iFont * pLopp));

            tt.SetResolution(Scale, Scale);
            Graphics g;

            g = Graphics.FromImage(tt);

            // A new bitmap starts transparent, so formats other than Png and Gif get a white
            // background, while Png and Gif keep transparency.
            if (img != ImageFormat.Png && img != ImageFormat.Gif)
            {
                g.FillRectangle(Brushes.White, g.VisibleClipBounds);
            }

            
            

            // Results go back by reference in pixels: the width less the margin, the height
            // without font room, and the margin. PageUnit becomes Pixel so later drawing uses
            // these numbers directly.
            pX = iWidth - iMargin;
            pY = iHeight;
            pMargin = iMargin;

            g.PageUnit = System.Drawing.GraphicsUnit.Pixel;
            
            return g;

        }

        
        //============================
        // 文字列をそのまま返します
        //============================
        internal string ProcessText(string pString, ref System.Drawing.Font pFont, ref float pseX)
        {
            // Returns the text unchanged and leaves the font and width references untouched.
            return (pString);
        }

        /// <summary>
        /// Same as the three-argument version; bitlen is ignored.
        /// </summary>
        internal string ProcessText(string pString, ref System.Drawing.Font pFont, ref float pseX, int bitlen)
        {
            return (pString);
        }


        //============================
        // QRコード
        //============================

        internal string GetQrDataKey()
        {
            // Returns the fixed QR data name constant.
            return QR_DATA_NAMESPACE;
        }
        //========================================================================================
        //
        //========================================================================================
        internal BarCodeWriter Clone()
        {
            // Every field is a bool, float or string, so the shallow copy shares no mutable state
            // with the original.
            return ((BarCodeWriter)this.MemberwiseClone());

        }
        //========================================================================================
        //
        //========================================================================================
        internal string RunLengthEncode(string src)
        { 
            // Turns a string of 1s and 0s into alternating run lengths, starting with a run of 1s,
            // each written as '0' plus the count. Example: 1110010 has runs 3, 2, 1, 1 and returns
            // 3211. A leading 0 gives a first 0, empty input returns 0, and runs above 9 give
            // characters past 9, such as ':'.
            bool BlackRun;
            int i, max,count;
            string BarCode = "";

            max = src.Length;
            BlackRun = true;
            count = 0;


            for (i = 0; i < max; i++)
            {
                if (BlackRun)
                {
                    if (src[i] == '1')
                    {
                        count = count + 1;
                    }
                    else
                    {
                        BlackRun = false;
                        BarCode = BarCode + ((char)((count + 48))).ToString();
                        count = 1;
                    }
                }
                else {
                    if (src[i] == '0')
                    {
                        count = count + 1;
                    }
                    else
                    {
                        BlackRun = true;
                        BarCode = BarCode + ((char)((count + 48))).ToString(); ;
                        count = 1;
                    }
                }
            }
            BarCode = BarCode + ((char)((count + 48))).ToString();
            return (BarCode);
        }
    }
}
