/*
 * Reads and writes settings in the Windows registry. RegKey opens one key when it is built, either
 * under CurrentUser\Software or as a custom path under a chosen root, and offers typed GetVal and
 * SetVal calls on that key. The static GetKey and SetKey helpers each open a RegKey, make one call
 * and dispose it. Reads convert stored text through ObjTool.ConvertStringToObj, and writes report
 * success as a bool because every registry exception is swallowed. SecuredPassword is a plain
 * holder for a password string.
 */
using System;
using System.Linq;

using Microsoft.Win32;

namespace Valnotia
{
    /// <summary>
    /// Stores the text as given in a private field; the property reads and writes it unchanged.
    /// </summary>
    class SecuredPassword
    {
        private string _Password;
        internal string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }
    }

    /// <summary>
    /// Wraps one registry key opened in the constructor. When the key could not be opened the field
    /// is null, every read returns its default and every write returns false.
    /// </summary>
    class RegKey : IDisposable
    {
        private RegistryKey _RegKey;

        /// <summary>
        /// Places Key under CurrentUser\Software and opens it read-only unless bReadOnly is false.
        /// </summary>
        internal RegKey(String Key, bool bReadOnly = true)
            : this(HKEYRoot.CurrentUser, KeySub.Software, Key, bReadOnly)
        {
        }

        private bool _disposed = false;
        /// <summary>
        /// With KeySub.Custom the Key text is the whole path under the root. Otherwise the KeySub
        /// member name is put in front, so Key "App" under KeySub.Software becomes Software\App.
        /// </summary>
        private RegKey(HKEYRoot root, KeySub sub, String Key, bool bReadOnly)
        {
            String Subkey = String.Empty;
            if (sub == KeySub.Custom)
                Subkey = Key;
            else
                Subkey = sub + "\\" + Key;

            RegistryKeyPermissionCheck rw = RegistryKeyPermissionCheck.ReadSubTree;
            if (!bReadOnly)
                rw = RegistryKeyPermissionCheck.ReadWriteSubTree;

            // Read-only mode opens an existing key, which gives null when the key is absent. Write
            // mode creates the path if needed and opens it for writing. A root outside these three
            // cases leaves the key null.
            switch (root)
            {
                case HKEYRoot.ClassesRoot:
                    if (bReadOnly)
                        _RegKey = Registry.ClassesRoot.OpenSubKey(Subkey);
                    else
                        _RegKey = Registry.ClassesRoot.CreateSubKey(Subkey, rw);

                    break;
                case HKEYRoot.CurrentUser:
                    if (bReadOnly)
                        _RegKey = Registry.CurrentUser.OpenSubKey(Subkey, rw);
                    else
                        _RegKey = Registry.CurrentUser.CreateSubKey(Subkey, rw);

                    break;
                case HKEYRoot.LocalMachine:
                    if (bReadOnly)
                        _RegKey = Registry.LocalMachine.OpenSubKey(Subkey, rw);
                    else
                        _RegKey = Registry.LocalMachine.CreateSubKey(Subkey, rw);
                    break;
            }
        }
        /// <summary>
        /// The finalizer only clears the field; Dispose also closes the key.
        /// </summary>
        ~RegKey()
        {
            _RegKey = null;
        }
        /// <summary>
        /// Returns DefaultValue when the key is not open or the value is missing or has empty text.
        /// When text is present but fails to parse, ConvertStringToObj yields default(T) instead,
        /// so reading "abc" as Int32 gives 0 rather than DefaultValue.
        /// </summary>
        internal T GetVal<T>(String strKeyValue, T DefaultValue)
        {
            T outValue = DefaultValue;
            try
            {
                if (_RegKey != null)
                {
                    Object Obj = _RegKey.GetValue(strKeyValue);
                    String _Obj = String.Empty;
                    if (ObjTool.IsNotNullAndNotEmpty(Obj))
                    {
                        // A multi-string value is joined with no separator, so the lines "ab" and
                        // "cd" are converted as "abcd".
                        if (Obj is Object[])
                        {
                            String strMultiLinedObj = String.Empty;
                            String[] variant = (String[])Obj;
                            foreach (String strMultiLine in variant)
                            {
                                strMultiLinedObj += strMultiLine;
                            }
                            _Obj = strMultiLinedObj;
                        }
                        else
                        {
                            _Obj = Obj.ToString();
                        }
                        outValue = ObjTool.ConvertStringToObj<T>(_Obj);
                    }
                }
            }
            catch (Exception)
            { }

            return outValue;
        }

        /// <summary>
        /// A binary value comes back as it is stored. Any other value is read as text and each
        /// character turned into one byte by parsing it as a number, so "123" gives {1, 2, 3}. A
        /// character that is not a digit makes the parse throw, and the result is then null, as it
        /// is for a missing value.
        /// </summary>
        internal byte[] GetVal(String strKeyValue)
        {
            byte[] outValue = null;
            try
            {
                Object Obj = (_RegKey != null) ? _RegKey.GetValue(strKeyValue) : null;
                if (Obj is byte[])
                    return (byte[])Obj;

                String _Obj = GetVal<String>(strKeyValue, String.Empty);
                if (!String.IsNullOrEmpty(_Obj))
                {
                    byte[] _outValue = new byte[_Obj.Length];
                    for (int i = 0; i < _outValue.Length; ++i)
                        _outValue[i] = Byte.Parse(Convert.ToString(_Obj[i]));

                    outValue = _outValue;
                }
            }
            catch (Exception)
            { }

            return outValue;
        }

        /// <summary>
        /// Int32 is written as a DWORD, Int64 as a QWORD and any other T as a string value. Returns
        /// false when the key is not open or the write throws, for example on a key opened
        /// read-only.
        /// </summary>
        internal bool SetVal<T>(String strKeyValue, T Value)
        {
            bool bIsSet = false;
            try
            {
                if (_RegKey != null)
                {
                    if (Value is Int32) //REG_DWORD
                    {
                        _RegKey.SetValue(strKeyValue, Value, RegistryValueKind.DWord);
                    }
                    else if (Value is Int64) //REG_QWORD
                    {
                        _RegKey.SetValue(strKeyValue, Value, RegistryValueKind.QWord);
                    }
                    else //REG_SZ
                    {
                        _RegKey.SetValue(strKeyValue, Value, RegistryValueKind.String);
                    }
                    bIsSet = true; 
                }
            }
            catch (Exception)
            { }

            return bIsSet;
        }

        /// <summary>
        /// Writes the bytes as a binary value. When the key is not open the call throws inside the
        /// try, so the result is false in that case too.
        /// </summary>
        internal bool SetVal(String strKeyValue, byte[] ByteValue)
        {
            try
            {
                _RegKey.SetValue(strKeyValue, ByteValue, RegistryValueKind.Binary); //REG_BINARY
                return true;
            }
            catch (Exception)
            { }

            return false;
        }

        /// <summary>
        /// Sets the Key and its value to the current user's software registry.
        /// </summary>
        /// <param name="SubKey">the sub key to assign under the software.</param>
        /// <param name="KeyValue">the key you wish to set.</param>
        /// <param name="Value">the value you want the key to be pointing to.</param>
        /// <returns>true if success...false if not.</returns>
        internal static bool SetKey<T>(String SubKey, String KeyValue, T Value)
        {
            bool bIsSet = false;
            // Opens the key for writing, so the Software\SubKey path is created when it is
            // missing; the using block drops the key once the one value is set.
            using (RegKey clsReg = new RegKey(HKEYRoot.CurrentUser, KeySub.Software, SubKey, false))
            {
                bIsSet = clsReg.SetVal<T>(KeyValue, Value);
            }
            return bIsSet;
        }

        /// <summary>
        /// Sets the Key and its value to the current user's software registry.
        /// </summary>
        /// <param name="SubKey">the sub key to assign under the software.</param>
        /// <param name="KeyValue">the key you wish to set.</param>
        /// <param name="ByteValue">the byte value you want the key to be pointing to.</param>
        /// <returns>true if success...false if not.</returns>
        internal static bool SetKey(String SubKey, String KeyValue, byte[] ByteValue)
        {
            bool bIsSet = false;
            // Same path rules as the generic overload above, with the bytes stored as a binary
            // value.
            using (RegKey clsReg = new RegKey(HKEYRoot.CurrentUser, KeySub.Software, SubKey, false))
            {
                bIsSet = clsReg.SetVal(KeyValue, ByteValue);
            }
            return bIsSet;
        }

        /// <summary>
        /// Sets the Key and its value to the given root key's custom subkey.
        /// </summary>
        /// <param name="rootKey">the root key to store your custom subkey under.</param>
        /// <param name="SubKey">the sub key to assign under the software.</param>
        /// <param name="KeyValue">the key you wish to set.</param>
        /// <param name="Value">the value you want the key to be pointing to.</param>
        /// <returns>true if success...false if not.</returns>
        internal static bool SetKey<T>(HKEYRoot rootKey, String SubKey, String KeyValue, T Value)
        {
            bool bIsSet = false;
            // KeySub.Custom makes SubKey the full path under rootKey, with no Software prefix.
            using (RegKey clsReg = new RegKey(rootKey, KeySub.Custom, SubKey, false))
            {
                bIsSet = clsReg.SetVal<T>(KeyValue, Value);
            }
            return bIsSet;
        }

        /// <summary>
        /// Sets the Key and its value to the given root key's custom subkey.
        /// </summary>
        /// <param name="rootKey">the root key to store your custom subkey under.</param>
        /// <param name="SubKey">the sub key to assign under the software.</param>
        /// <param name="KeyValue">the key you wish to set.</param>
        /// <param name="ByteValue">the byte value you want the key to be pointing to.</param>
        /// <returns>true if success...false if not.</returns>
        internal static bool SetKey(HKEYRoot rootKey, String SubKey, String KeyValue, byte[] ByteValue)
        {
            bool bIsSet = false;
            using (RegKey clsReg = new RegKey(rootKey, KeySub.Custom, SubKey, false))
            {
                bIsSet = clsReg.SetVal(KeyValue, ByteValue);
            }
            return bIsSet;
        }

        /// <summary>
        /// Gets the Key and the value it is assigned from the current user's registry software section.
        /// </summary>
        /// <param name="DefaultValue">default value to be handed to client in case of failure.</param>
        /// <param name="SubKey">the subkey that needs to be retrieved from Software.</param>
        /// <param name="KeyValue">the key that needs to be retrieved from subkey under Software.</param>
        /// <returns>the default value you passed in or the value thats actually set in registry.</returns>
        internal static T GetKey<T>(String SubKey, String KeyValue, T DefaultValue)
        {
            T outValue = default(T);
            // Opens the key read-only, so a missing path creates nothing and GetVal hands back
            // DefaultValue itself.
            using (RegKey clsReg = new RegKey(HKEYRoot.CurrentUser, KeySub.Software, SubKey, true))
            {
                outValue = clsReg.GetVal<T>(KeyValue, DefaultValue);
            }
            return outValue;
        }

        /// <summary>
        /// Gets the Key and the value it is assigned from the current user's registry software section.
        /// </summary>
        /// <param name="SubKey">the subkey that needs to be retrieved from Software.</param>
        /// <param name="KeyValue">the key that needs to be retrieved from subkey under Software.</param>
        /// <returns>the value in the registry of the key you wanted.</returns>
        internal static byte[] GetKey(String SubKey, String KeyValue)
        {
            byte[] outValue = null;
            // A missing key leaves the wrapper unopened, so the result is null.
            using (RegKey clsReg = new RegKey(HKEYRoot.CurrentUser, KeySub.Software, SubKey, true))
            {
                outValue = clsReg.GetVal(KeyValue);
            }
            return outValue;
        }

        /// <summary>
        /// Gets the Key and the value it is assigned from the current user's registry custom section.
        /// </summary>
        /// <param name="rootKey">the root key in which your custom subkey is under.</param>
        /// <param name="DefaultValue">default value to be handed to client in case of failure.</param>
        /// <param name="SubKey">the subkey that needs to be retrieved from Software.</param>
        /// <param name="KeyValue">the key that needs to be retrieved from subkey under Software.</param>
        /// <returns>the default value you passed in or the value thats actually set in registry.</returns>
        internal static T GetKey<T>(HKEYRoot rootKey, String SubKey, String KeyValue, T DefaultValue)
        {
            T outValue = default(T);
            // Opens the key read-only under rootKey, so a missing path yields DefaultValue and
            // nothing is created.
            using (RegKey clsReg = new RegKey(rootKey, KeySub.Custom, SubKey, true))
            {
                outValue = clsReg.GetVal<T>(KeyValue, DefaultValue);
            }
            return outValue;
        }

        /// <summary>
        /// Gets the Key and the value it is assigned from the current user's registry custom section.
        /// </summary>
        /// <param name="rootKey">the root key in which your custom subkey is under.</param>
        /// <param name="SubKey">the subkey that needs to be retrieved from Software.</param>
        /// <param name="KeyValue">the key that needs to be retrieved from subkey under Software.</param>
        /// <returns>the value in the registry of the key you wanted.</returns>
        internal static byte[] GetKey(HKEYRoot rootKey, String SubKey, String KeyValue)
        {
            byte[] outValue = null;
            using (RegKey clsReg = new RegKey(rootKey, KeySub.Custom, SubKey, true))
            {
                outValue = clsReg.GetVal(KeyValue);
            }
            return outValue;
        }

        #region IDisposable Members

        /// <summary>
        /// SuppressFinalize keeps the finalizer from running after an explicit Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// _disposed makes repeated calls harmless; the disposing path closes the key, and both
        /// paths clear the field.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    if (_RegKey != null) _RegKey.Close();
                }
                _RegKey = null;
                this._disposed = true;
            }
        }

        #endregion
    }
}
