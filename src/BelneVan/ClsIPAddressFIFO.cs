using System;
using System.Collections.Generic;
using System.Collections;
using System.Net;

namespace BelneVan
{
    // This class holds the list of the IP addresses used
    // in controllers. They are stored in ulong form in
    // the registry
    public class ClsIPAddressFIFO
    {
        System.Collections.ArrayList m_arrIPs;
        String m_strRegKey = String.Empty;

        public
        ClsIPAddressFIFO() // Constructor
        {
            m_arrIPs = new System.Collections.ArrayList();

            m_strRegKey = @"Valridor\BelneVan";
        }

        // Public properties
        public int Count
        {
            get { return m_arrIPs.Count; }
        }

        public ArrayList List
        { get { return m_arrIPs; } }

        // Get the ULONG value od the IP address
        public ulong
        GetULAddressOnIndex(int index)
        {
            if ((index < 0) || (index >= m_arrIPs.Count))
            {
                throw (new Exception("Index out of range [IP Array]!"));
            }

            // Addresses are stored as the 32-bit value built in AddAddress, so a stored value
            // above uint range makes ToUInt32 throw OverflowException.
            return System.Convert.ToUInt32(m_arrIPs[index]);
        }

        // Return the string representation of the IP address
        public string
        GetAddressOnIndex(int index)
        {
            ulong value = GetULAddressOnIndex(index);

            // IPAddress(long) reads the value in network order, so the value packed with byte 0 in
            // the low bits gives back the dotted string as it was entered.
            return (new System.Net.IPAddress((long)value).ToString());
        }

        // Add a new IP address to the FIFO list. If it
        // already exists in the list, move it to the top of 
        // the list
        public void
        AddAddress(string ipstr)
        {
            System.Net.IPAddress ipa = IPAddress.Parse(ipstr);
            byte[] ipbytes = ipa.GetAddressBytes();

            // Check if it's there
            for (int i = 0; i < m_arrIPs.Count; i++)
            {
                IPAddress test;

                test = new IPAddress(System.Convert.ToUInt32(m_arrIPs[i]));
                if (ipa.Equals(test))
                {
                    // Remove it from the list
                    m_arrIPs.RemoveAt(i);
                    break;
                }
            }

            // Add it to the list
            ulong add_val;
            add_val = ((ulong)ipbytes[3] << 24)
                | ((ulong)ipbytes[2] << 16)
                | ((ulong)ipbytes[1] << 8)
                | ((ulong)ipbytes[0]);

            // The newest address always sits at index 0. Any earlier copy has already been
            // removed, so no address appears twice.
            m_arrIPs.Insert(0, add_val);
        }

        // Load IP addresses from the registry
        public void
        LoadFromRegistry()
        {
            try
            {
                // Browse through the registry to open the correct key...
                object val;

                Microsoft.Win32.RegistryKey key;

                key = Microsoft.Win32.Registry.CurrentUser;
                key = key.OpenSubKey(@"Software\" + m_strRegKey);

                if (key != null)
                {
                    // At most ten entries are read. Reading stops at the first missing value, so a
                    // gap hides every entry after it.
                    for (int i = 0; i < 10; i++)
                    {
                        string rval = "IPAdd" + i.ToString();

                        val = key.GetValue(rval);
                        if (val != null)
                        {
                            m_arrIPs.Add(System.Convert.ToUInt32(val));
                        }
                        else break;
                    }

                    key.Close();
                }
            }
            catch (Exception ex)
            {
                // Registry errors are ignored, so a failed load leaves the list empty or partly
                // filled.
                ex.GetType();
            }
        }

        public void
        StoreToRegistry()
        {
            if (m_strRegKey != String.Empty)
            {
                String[] sub_keys;

                sub_keys = m_strRegKey.Split('\\');

                try
                {
                    // Browse through the registry to open the correct key...
                    Microsoft.Win32.RegistryKey key;

                    key = Microsoft.Win32.Registry.CurrentUser;
                    key = key.OpenSubKey("Software", true);
                    for (int i = 0; i < sub_keys.Length; i++)
                    {
                        // CreateSubKey opens each level, or creates it if it is absent, so the
                        // first save builds the whole key path. Each level is closed once the
                        // next is open.
                        Microsoft.Win32.RegistryKey parent = key;
                        key = key.CreateSubKey(sub_keys[i]);
                        parent.Close();
                    }

                    // Only the ten newest addresses are written, which matches the limit used by
                    // LoadFromRegistry.
                    for (int i = 0; i < (m_arrIPs.Count < 10 ? m_arrIPs.Count : 10); i++)
                    {
                        // Write the registry
                        string rval = "IPAdd" + i.ToString();

                        // Values are boxed ulong, so the registry stores each one as a string.
                        // LoadFromRegistry converts it back with ToUInt32.
                        key.SetValue(rval, m_arrIPs[i]);
                    }
                    key.Close();
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
            }
        }
    }
}
