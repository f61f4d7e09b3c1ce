/*
 * Maps a wireless network profile XML document onto objects that
 * System.Xml.Serialization.XmlSerializer reads and writes through public properties, with one
 * class per element. The classes form a tree. The MSM block leads through security, authEncryption
 * and OneX down to EAPConfig, EapHostConfig and the EAP method, and SSIDConfig with its SSID
 * entries sits beside it. Optional value-type elements are paired with an XmlIgnore'd ...Specified
 * flag, which the serializer checks before writing the element and sets to true when it reads one.
 * Child elements that no property matches land in the Any arrays, so unrecognised content survives
 * a read and rewrite.
 */
namespace DCWlanProfile
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Holds the connectivity and security children of the MSM element, plus any unmatched children
    /// in Any.
    /// </summary>
    [Serializable, XmlType(Namespace="http://www.microsoft.com/networking/WLAN/profile/v1", AnonymousType=true), GeneratedCode("xsd", "2.0.50727.42"), DebuggerStepThrough, DesignerCategory("code")]
    public class WLANProfileMSM
    {
        /// <summary>
        /// Left null by the constructor, so a new object writes no connectivity element until a
        /// caller assigns one, because the serializer skips null reference members.
        /// </summary>
        private WLANProfileMSMConnectivity connectivityField;
        private WLANProfileMSMSecurity securityField;
        private XmlElement[] anyField;

        /// <summary>
        /// Creates the security child up front, so callers can set nested security values without a
        /// null check, and a serialized new object always carries a security element.
        /// </summary>
        public WLANProfileMSM()
        {
            this.securityField = new WLANProfileMSMSecurity();
        }

        public WLANProfileMSMConnectivity connectivity
        {
            get
            {
                return this.connectivityField;
            }
            set
            {
                this.connectivityField = value;
            }
        }

        public WLANProfileMSMSecurity security
        {
            get
            {
                return this.securityField;
            }
            set
            {
                this.securityField = value;
            }
        }

        /// <summary>
        /// Collects any MSM child element that neither connectivity nor security matches and writes
        /// it back on output, which keeps unknown profile content through a round trip.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }
    }

    /// <summary>
    /// Every serialized member here carries an explicit Order, which fixes the element sequence no
    /// matter how the properties below are declared: authEncryption 0, OneX 1, sharedKey 2,
    /// keyIndex 3, PMKCacheMode 4, PMKCacheTTL 5, PMKCacheSize 6, preAuthMode 7, preAuthThrottle 8,
    /// Any 9. Once one element member has an Order, the XmlSerializer requires it on all of them,
    /// so a property added here needs its own Order value as well.
    /// </summary>
    [Serializable, XmlType(Namespace="http://www.microsoft.com/networking/WLAN/profile/v1", AnonymousType=true), GeneratedCode("xsd", "2.0.50727.42"), DebuggerStepThrough, DesignerCategory("code")]
    public class WLANProfileMSMSecurity
    {
        private WLANProfileMSMSecurityAuthEncryption authEncryptionField;
        private WLANProfileMSMSecurityOneX oneXField;
        private WLANProfileMSMSecuritySharedKey sharedKeyField;
        /// <summary>
        /// Held as a string although the element is an XML integer, as are the PMK cache TTL and
        /// size and preAuthThrottle below; a null value leaves the element out.
        /// </summary>
        private string keyIndexField;
        private WLANProfileMSMSecurityPMKCacheMode pMKCacheModeField;
        /// <summary>
        /// PMKCacheMode is an enum, a value type that cannot be null, so whether its element exists
        /// is tracked by this separate flag; the same holds for preAuthMode and its flag.
        /// </summary>
        private bool pMKCacheModeFieldSpecified;
        private string pMKCacheTTLField;
        private string pMKCacheSizeField;
        private WLANProfileMSMSecurityPreAuthMode preAuthModeField;
        private bool preAuthModeFieldSpecified;
        private string preAuthThrottleField;
        private XmlElement[] anyField;

        /// <summary>
        /// Pre-creates authEncryption and OneX, so both elements appear in the output of a new
        /// object; sharedKey stays null and is omitted until assigned.
        /// </summary>
        public WLANProfileMSMSecurity()
        {
            this.authEncryptionField = new WLANProfileMSMSecurityAuthEncryption();
            this.oneXField = new WLANProfileMSMSecurityOneX();
        }

        /// <summary>
        /// The element namespace is given here on the property, so OneX is written and read under a
        /// different namespace than its security parent.
        /// </summary>
        [XmlElement(Order=1, Namespace="http://www.microsoft.com/networking/OneX/v1")]
        public WLANProfileMSMSecurityOneX OneX
        {
            get
            {
                return this.oneXField;
            }
            set
            {
                this.oneXField = value;
            }
        }

        /// <summary>
        /// Typed as an XML integer but kept as text, so this class applies no numeric range to the
        /// value.
        /// </summary>
        [XmlElement(Order=8, DataType="integer")]
        public string preAuthThrottle
        {
            get
            {
                return this.preAuthThrottleField;
            }
            set
            {
                this.preAuthThrottleField = value;
            }
        }

        [XmlElement(Order=5, DataType="integer")]
        public string PMKCacheTTL
        {
            get
            {
                return this.pMKCacheTTLField;
            }
            set
            {
                this.pMKCacheTTLField = value;
            }
        }

        [XmlElement(Order=7)]
        public WLANProfileMSMSecurityPreAuthMode preAuthMode
        {
            get
            {
                return this.preAuthModeField;
            }
            set
            {
                this.preAuthModeField = value;
            }
        }

        /// <summary>
        /// Must be set to true along with PMKCacheMode for that element to be written. For example,
        /// assigning PMKCacheMode alone leaves this false, and the output has no PMKCacheMode
        /// element. After a read, true means the element was present.
        /// </summary>
        [XmlIgnore]
        public bool PMKCacheModeSpecified
        {
            // The MarshalAs attributes on bool accessors in these classes describe a one-byte
            // boolean for native interop; the XmlSerializer does not use them, so they do not
            // change the XML.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.pMKCacheModeFieldSpecified;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.pMKCacheModeFieldSpecified = value;
            }
        }

        /// <summary>
        /// Same gating for preAuthMode: its value is written only while this flag is true.
        /// </summary>
        [XmlIgnore]
        public bool preAuthModeSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.preAuthModeFieldSpecified;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.preAuthModeFieldSpecified = value;
            }
        }

        /// <summary>
        /// Unmatched security children are gathered here and written last, at order 9.
        /// </summary>
        [XmlAnyElement(Order=9)]
        public XmlElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }

        /// <summary>
        /// Null by default, so no sharedKey element is written unless one is assigned.
        /// </summary>
        [XmlElement(Order=2)]
        public WLANProfileMSMSecuritySharedKey sharedKey
        {
            get
            {
                return this.sharedKeyField;
            }
            set
            {
                this.sharedKeyField = value;
            }
        }

        [XmlElement(Order=0)]
        public WLANProfileMSMSecurityAuthEncryption authEncryption
        {
            get
            {
                return this.authEncryptionField;
            }
            set
            {
                this.authEncryptionField = value;
            }
        }

        [XmlElement(Order=3, DataType="integer")]
        public string keyIndex
        {
            get
            {
                return this.keyIndexField;
            }
            set
            {
                this.keyIndexField = value;
            }
        }

        [XmlElement(Order=6, DataType="integer")]
        public string PMKCacheSize
        {
            get
            {
                return this.pMKCacheSizeField;
            }
            set
            {
                this.pMKCacheSizeField = value;
            }
        }

        [XmlElement(Order=4)]
        public WLANProfileMSMSecurityPMKCacheMode PMKCacheMode
        {
            get
            {
                return this.pMKCacheModeField;
            }
            set
            {
                this.pMKCacheModeField = value;
            }
        }
    }

    /// <summary>
    /// Holds the authentication and encryption choice, written as authentication (1), encryption
    /// (2), useOneX (3), then Any (4), regardless of declaration order. Both child objects start
    /// null and are omitted until set.
    /// </summary>
    [Serializable, XmlType(Namespace="http://www.microsoft.com/networking/WLAN/profile/v1", AnonymousType=true), GeneratedCode("xsd", "2.0.50727.42"), DebuggerStepThrough, DesignerCategory("code")]
    public class WLANProfileMSMSecurityAuthEncryption
    {
        private WLANProfileMSMSecurityAuthEncryptionAuthentication authenticationField;
        private WLANProfileMSMSecurityAuthEncryptionEncryption encryptionField;
        private bool useOneXField;
        private bool useOneXFieldSpecified;
        private XmlElement[] anyField;

        [XmlElement(Order=2)]
        public WLANProfileMSMSecurityAuthEncryptionEncryption encryption
        {
            get
            {
                return this.encryptionField;
            }
            set
            {
                this.encryptionField = value;
            }
        }

        [XmlElement(Order=1)]
        public WLANProfileMSMSecurityAuthEncryptionAuthentication authentication
        {
            get
            {
                return this.authenticationField;
            }
            set
            {
                this.authenticationField = value;
            }
        }

        [XmlAnyElement(Order=4)]
        public XmlElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }

        /// <summary>
        /// A bool is never null, so its presence is decided by useOneXSpecified: with that flag
        /// false, even a true useOneX is left out of the output.
        /// </summary>
        [XmlElement(Order=3)]
        public bool useOneX
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.useOneXField;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.useOneXField = value;
            }
        }

        /// <summary>
        /// Set this together with useOneX; a false useOneX with this flag true writes an explicit
        /// false element.
        /// </summary>
        [XmlIgnore]
        public bool useOneXSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.useOneXFieldSpecified;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.useOneXFieldSpecified = value;
            }
        }
    }

    /// <summary>
    /// Holds the 802.1X settings. No member carries an Order, and the element's namespace comes
    /// from the OneX property declared on the security class.
    /// </summary>
    [Serializable, XmlType(AnonymousType=true), GeneratedCode("xsd", "2.0.50727.42"), DebuggerStepThrough, DesignerCategory("code")]
    public class WLANProfileMSMSecurityOneX
    {
        private bool cacheUserDataField;
        /// <summary>
        /// Each value-type setting in this class has its own ...Specified partner field; the two
        /// are stored separately, so setting a value never changes its flag or the reverse.
        /// </summary>
        private bool cacheUserDataFieldSpecified;
        private WLANProfileMSMSecurityOneXHeldPeriod heldPeriodField;
        private bool heldPeriodFieldSpecified;
        private WLANProfileMSMSecurityOneXAuthPeriod authPeriodField;
        private bool authPeriodFieldSpecified;
        private WLANProfileMSMSecurityOneXStartPeriod startPeriodField;
        private bool startPeriodFieldSpecified;
        private WLANProfileMSMSecurityOneXMaxStart maxStartField;
        private bool maxStartFieldSpecified;
        private WLANProfileMSMSecurityOneXMaxAuthFailures maxAuthFailuresField;
        private bool maxAuthFailuresFieldSpecified;
        private WLANProfileMSMSecurityOneXSupplicantMode supplicantModeField;
        private bool supplicantModeFieldSpecified;
        private WLANProfileMSMSecurityOneXAuthMode authModeField;
        private bool authModeFieldSpecified;
        private WLANProfileMSMSecurityOneXSingleSignOn singleSignOnField;
        private WLANProfileMSMSecurityOneXEAPConfig eAPConfigField;
        private XmlElement[] anyField;

        /// <summary>
        /// Creates EAPConfig, whose constructor in turn creates EapHostConfig and its EapMethod, so
        /// the whole EAP chain exists on a new object; singleSignOn stays null and is omitted until
        /// assigned.
        /// </summary>
        public WLANProfileMSMSecurityOneX()
        {
            this.eAPConfigField = new WLANProfileMSMSecurityOneXEAPConfig();
        }

        /// <summary>
        /// Written only when cacheUserDataSpecified is true. For example, cacheUserData = true with
        /// the flag still false produces no element.
        /// </summary>
        public bool cacheUserData
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.cacheUserDataField;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.cacheUserDataField = value;
            }
        }

        [XmlIgnore]
        public bool cacheUserDataSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.cacheUserDataFieldSpecified;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.cacheUserDataFieldSpecified = value;
            }
        }

        /// <summary>
        /// Enum-typed timing setting written only while heldPeriodSpecified is true; authPeriod,
        /// startPeriod, maxStart, maxAuthFailures, supplicantMode and authMode follow the same rule
        /// with their own flags.
        /// </summary>
        public WLANProfileMSMSecurityOneXHeldPeriod heldPeriod
        {
            get
            {
                return this.heldPeriodField;
            }
            set
            {
                this.heldPeriodField = value;
            }
        }

        [XmlIgnore]
        public bool heldPeriodSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.heldPeriodFieldSpecified;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.heldPeriodFieldSpecified = value;
            }
        }

        public WLANProfileMSMSecurityOneXAuthPeriod authPeriod
        {
            get
            {
                return this.authPeriodField;
            }
            set
            {
                this.authPeriodField = value;
            }
        }

        [XmlIgnore]
        public bool authPeriodSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.authPeriodFieldSpecified;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.authPeriodFieldSpecified = value;
            }
        }

        public WLANProfileMSMSecurityOneXStartPeriod startPeriod
        {
            get
            {
                return this.startPeriodField;
            }
            set
            {
                this.startPeriodField = value;
            }
        }

        [XmlIgnore]
        public bool startPeriodSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.startPeriodFieldSpecified;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.startPeriodFieldSpecified = value;
            }
        }

        public WLANProfileMSMSecurityOneXMaxStart maxStart
        {
            get
            {
                return this.maxStartField;
            }
            set
            {
                this.maxStartField = value;
            }
        }

        [XmlIgnore]
        public bool maxStartSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.maxStartFieldSpecified;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.maxStartFieldSpecified = value;
            }
        }

        public WLANProfileMSMSecurityOneXMaxAuthFailures maxAuthFailures
        {
            get
            {
                return this.maxAuthFailuresField;
            }
            set
            {
                this.maxAuthFailuresField = value;
            }
        }

        [XmlIgnore]
        public bool maxAuthFailuresSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.maxAuthFailuresFieldSpecified;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.maxAuthFailuresFieldSpecified = value;
            }
        }

        public WLANProfileMSMSecurityOneXSupplicantMode supplicantMode
        {
            get
            {
                return this.supplicantModeField;
            }
            set
            {
                this.supplicantModeField = value;
            }
        }

        [XmlIgnore]
        public bool supplicantModeSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.supplicantModeFieldSpecified;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.supplicantModeFieldSpecified = value;
            }
        }

        public WLANProfileMSMSecurityOneXAuthMode authMode
        {
            get
            {
                return this.authModeField;
            }
            set
            {
                this.authModeField = value;
            }
        }

        [XmlIgnore]
        public bool authModeSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.authModeFieldSpecified;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.authModeFieldSpecified = value;
            }
        }

        /// <summary>
        /// A reference type with no Specified flag: it is written exactly when it is non-null.
        /// </summary>
        public WLANProfileMSMSecurityOneXSingleSignOn singleSignOn
        {
            get
            {
                return this.singleSignOnField;
            }
            set
            {
                this.singleSignOnField = value;
            }
        }

        public WLANProfileMSMSecurityOneXEAPConfig EAPConfig
        {
            get
            {
                return this.eAPConfigField;
            }
            set
            {
                this.eAPConfigField = value;
            }
        }

        /// <summary>
        /// Unmatched children of OneX end up here and are written back after the named elements.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }
    }

    /// <summary>
    /// Holds the single sign-on block under OneX. type has no Specified flag, so as a value type it
    /// is always written; maxDelay and userBasedVirtualLan appear only when their flags are true.
    /// </summary>
    [Serializable, XmlType(AnonymousType=true), DebuggerStepThrough, GeneratedCode("xsd", "2.0.50727.42"), DesignerCategory("code")]
    public class WLANProfileMSMSecurityOneXSingleSignOn
    {
        private WLANProfileMSMSecurityOneXSingleSignOnType typeField;
        private WLANProfileMSMSecurityOneXSingleSignOnMaxDelay maxDelayField;
        private bool maxDelayFieldSpecified;
        private bool userBasedVirtualLanField;
        private bool userBasedVirtualLanFieldSpecified;


        /// <summary>
        /// The serializer writes maxDelay only while this is true, and sets it to true when a
        /// maxDelay element is read.
        /// </summary>
        [XmlIgnore]
        public bool maxDelaySpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.maxDelayFieldSpecified;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.maxDelayFieldSpecified = value;
            }
        }

        [XmlIgnore]
        public bool userBasedVirtualLanSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.userBasedVirtualLanFieldSpecified;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.userBasedVirtualLanFieldSpecified = value;
            }
        }

        public WLANProfileMSMSecurityOneXSingleSignOnType type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        public WLANProfileMSMSecurityOneXSingleSignOnMaxDelay maxDelay
        {
            get
            {
                return this.maxDelayField;
            }
            set
            {
                this.maxDelayField = value;
            }
        }

        public bool userBasedVirtualLan
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.userBasedVirtualLanField;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.userBasedVirtualLanField = value;
            }
        }
    }

    /// <summary>
    /// Only EapMethod and Any take part in serialization; Config and ConfigBlob are marked
    /// XmlIgnore, so they are neither written nor filled on read.
    /// </summary>
    [Serializable, XmlType(AnonymousType=true), DebuggerStepThrough, GeneratedCode("xsd", "2.0.50727.42"), DesignerCategory("code")]
    public class WLANProfileMSMSecurityOneXEAPConfigEapHostConfig
    {
        private WLANProfileMSMSecurityOneXEAPConfigEapHostConfigEapMethodType eapMethodTypeField;
        private string configField;
        private byte[] configBlobField;
        private XmlElement[] anyField;

        /// <summary>
        /// Pre-creates the EapMethod child, so its Type, VendorId, VendorType and AuthorId can be
        /// set directly on a new object.
        /// </summary>
        public WLANProfileMSMSecurityOneXEAPConfigEapHostConfig()
        {
            this.eapMethodTypeField = new WLANProfileMSMSecurityOneXEAPConfigEapHostConfigEapMethodType();
        }

        /// <summary>
        /// Excluded from the XML: bytes placed here live in memory only and are gone after a
        /// serialize and deserialize round trip.
        /// </summary>
        [XmlIgnore]
        public byte[] ConfigBlob
        {
            get
            {
                return this.configBlobField;
            }
            set
            {
                this.configBlobField = value;
            }
        }

        /// <summary>
        /// Unmatched children are gathered here and written after the EapMethod element.
        /// </summary>
        [XmlAnyElement(Order=3)]
        public XmlElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }

        [XmlElement(Order=0)]
        public WLANProfileMSMSecurityOneXEAPConfigEapHostConfigEapMethodType EapMethod
        {
            get
            {
                return this.eapMethodTypeField;
            }
            set
            {
                this.eapMethodTypeField = value;
            }
        }

        /// <summary>
        /// Also XmlIgnore, so a string set here never reaches the XML.
        /// </summary>
        [XmlIgnore]
        public string Config
        {
            get
            {
                return this.configField;
            }
            set
            {
                this.configField = value;
            }
        }
    }

    /// <summary>
    /// Identifies an EAP method by Type, VendorId, VendorType and AuthorId, written in that order
    /// (0 to 3) in this type's own namespace.
    /// </summary>
    [Serializable, XmlType(Namespace="http://www.microsoft.com/provisioning/EapCommon", AnonymousType=true), DebuggerStepThrough, DesignerCategory("code"), GeneratedCode("xsd", "2.0.50727.42")]
    public class WLANProfileMSMSecurityOneXEAPConfigEapHostConfigEapMethodType
    {
        /// <summary>
        /// Held as a byte, so only 0 to 255 fit; a larger number in the input cannot be read into
        /// it, and deserialization fails.
        /// </summary>
        private byte typeField;
        private uint vendorIdField;
        private uint vendorTypeField;
        private uint authorIdField;

        /// <summary>
        /// Sets both vendor fields to 0, the value their DefaultValue attributes name, so a new
        /// object writes neither vendor element.
        /// </summary>
        public WLANProfileMSMSecurityOneXEAPConfigEapHostConfigEapMethodType()
        {
            this.vendorIdField = 0;
            this.vendorTypeField = 0;
        }

        /// <summary>
        /// DefaultValue 0 makes the serializer skip the element when the value is 0. For example,
        /// VendorId = 0 writes nothing and VendorId = 5 writes the element; a missing element on
        /// read leaves the 0 from the constructor.
        /// </summary>
        [XmlElement(Order=1), DefaultValue(typeof(uint), "0")]
        public uint VendorId
        {
            get
            {
                return this.vendorIdField;
            }
            set
            {
                this.vendorIdField = value;
            }
        }

        [XmlElement(Order=2), DefaultValue(typeof(uint), "0")]
        public uint VendorType
        {
            get
            {
                return this.vendorTypeField;
            }
            set
            {
                this.vendorTypeField = value;
            }
        }

        [XmlElement(Order=0)]
        public byte Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        /// <summary>
        /// Has no DefaultValue, so unlike the vendor fields it is written even when 0.
        /// </summary>
        [XmlElement(Order=3)]
        public uint AuthorId
        {
            get
            {
                return this.authorIdField;
            }
            set
            {
                this.authorIdField = value;
            }
        }
    }

    /// <summary>
    /// Wraps the EAP configuration; its EapHostConfig child is created by the constructor and
    /// serialized under the namespace given on the property.
    /// </summary>
    [Serializable, XmlType(AnonymousType=true), GeneratedCode("xsd", "2.0.50727.42"), DebuggerStepThrough, DesignerCategory("code")]
    public class WLANProfileMSMSecurityOneXEAPConfig
    {
        private WLANProfileMSMSecurityOneXEAPConfigEapHostConfig eapHostConfigField;
        private XmlElement[] anyField;

        public WLANProfileMSMSecurityOneXEAPConfig()
        {
            this.eapHostConfigField = new WLANProfileMSMSecurityOneXEAPConfigEapHostConfig();
        }

        [XmlElement(Namespace="http://www.microsoft.com/provisioning/EapHostConfig")]
        public WLANProfileMSMSecurityOneXEAPConfigEapHostConfig EapHostConfig
        {
            get
            {
                return this.eapHostConfigField;
            }
            set
            {
                this.eapHostConfigField = value;
            }
        }

        [XmlAnyElement]
        public XmlElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }
    }

    /// <summary>
    /// Holds one or more SSID entries (order 1), an optional nonBroadcast flag (order 2) and
    /// unmatched children (order 3).
    /// </summary>
    [Serializable, GeneratedCode("xsd", "2.0.50727.42"), XmlType(Namespace="http://www.microsoft.com/networking/WLAN/profile/v1", AnonymousType=true), DebuggerStepThrough, DesignerCategory("code")]
    public class WLANProfileSSIDConfig
    {
        private WLANProfileSSIDConfigSSID[] sSIDField;
        private bool nonBroadcastField;
        private bool nonBroadcastFieldSpecified;
        private XmlElement[] anyField;

        /// <summary>
        /// Starts with a one-entry array, so a new object already has an SSID entry to fill; that
        /// entry has neither hex nor name set.
        /// </summary>
        public WLANProfileSSIDConfig()
        {
            this.sSIDField = new WLANProfileSSIDConfigSSID[] { new WLANProfileSSIDConfigSSID() };
        }

        [XmlIgnore]
        public bool nonBroadcastSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.nonBroadcastFieldSpecified;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.nonBroadcastFieldSpecified = value;
            }
        }

        [XmlAnyElement(Order=3)]
        public XmlElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }

        /// <summary>
        /// XmlElement on an array writes each entry as its own SSID element directly under
        /// SSIDConfig, with no wrapping element; for example, two entries yield two sibling SSID
        /// elements.
        /// </summary>
        [XmlElement(Order=1)]
        public WLANProfileSSIDConfigSSID[] SSID
        {
            get
            {
                return this.sSIDField;
            }
            set
            {
                this.sSIDField = value;
            }
        }

        /// <summary>
        /// Written only when nonBroadcastSpecified is true.
        /// </summary>
        [XmlElement(Order=2)]
        public bool nonBroadcast
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.nonBroadcastField;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.nonBroadcastField = value;
            }
        }
    }

    /// <summary>
    /// Holds one network name as hex bytes (order 0) and/or text (order 1); either may be null, and
    /// a null one is omitted.
    /// </summary>
    [Serializable, XmlType(Namespace="http://www.microsoft.com/networking/WLAN/profile/v1", AnonymousType=true), DesignerCategory("code"), GeneratedCode("xsd", "2.0.50727.42"), DebuggerStepThrough]
    public class WLANProfileSSIDConfigSSID
    {
        private byte[] hexField;
        private string nameField;
        private XmlElement[] anyField;

        [XmlElement(Order=1)]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [XmlAnyElement(Order=2)]
        public XmlElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }

        /// <summary>
        /// hexBinary writes two hex digits per byte, so bytes 0x4E 0x65 become 4E65, and parses
        /// such text back into bytes on read.
        /// </summary>
        [XmlElement(Order=0, DataType="hexBinary")]
        public byte[] hex
        {
            get
            {
                return this.hexField;
            }
            set
            {
                this.hexField = value;
            }
        }
    }
}
