using Cobra.Common;
using Cobra.Common.UserManagement;
using velneVo.ELO;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace velneVo.Config
{
    /// <summary>
    /// Implements a CobraField representing a DocSpace System Field.
    /// </summary>
    public class CobraField : IConvertible
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">Gets or sets the numeric ID of the DocSpace System Field the CobraField instance represents.</param>
        /// <param name="name">Gets or sets the name of the DocSpace System Field the CobraField instance represents.</param>
        public CobraField(int id, string name)
        {
            // This constructor leaves Guid empty and LogicalName null, so Custom is false for
            // fields created here.
            Name = name;
            ID = id;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">ID of the DocSpace System Field represented by the CobraField instance.</param>
        /// <param name="name">Name of the DocSpace System Field represented by the CobraField instance.</param>
        /// <param name="logicalName">Name of the underlying ELO Field represented by the CobraField instance.</param>
        public CobraField(int id, string name, string logicalName)
        {
            // Guid stays empty here; the numeric ID identifies the field.
            Name = name;
            ID = id;
            LogicalName = logicalName;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="guid">Gets or sets the guid of the DocSpace System Field the CobraField instance represents.</param>        
        /// <param name="name">Gets or sets the name of the DocSpace System Field the CobraField instance represents.</param>
        /// <param name="logicalName">Gets or sets the logical field name of the DocSpace System Field the CobraField instance represents.</param>
        public CobraField(Guid guid, string name, string logicalName)
        {
            // ID stays zero here; the guid identifies the field.
            Name = name;
            Guid = guid;
            LogicalName = logicalName;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="guid">Gets or sets the guid of the DocSpace System Field the CobraField instance represents.</param>        
        /// <param name="name">Gets or sets the name of the DocSpace System Field the CobraField instance represents.</param>
        /// <param name="custom">Whether the field is custom.</param>
        public CobraField(Guid guid, string name, bool custom)
        {
            Guid = guid;
            Name = name;
            // The custom flag is stored as text in LogicalName, so this constructor leaves no
            // separate logical name. Custom reads the flag back by comparing this text.
            LogicalName = custom.ToString();
        }

        /// <summary>
        /// Gets or sets the guid.
        /// </summary>
        /// <value>
        /// The guid.
        /// </value>
        public Guid Guid { get; private set; }

        /// <summary>
        /// Gets the name of the DocSpace System Field the CobraField instance represents.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the logical field name of the CobraField instance, if it represents a DocSpace System Field.
        /// </summary>
        /// <value>
        /// The logical field name.
        /// </value>
        public string LogicalName { get; private set; }

        /// <summary>
        /// Gets the numeric ID of the CobraField instance, if it represents a DocSpace System Field.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public int ID { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="CobraField"/> is custom.
        /// </summary>
        /// <value>
        ///   <c>true</c> if custom; otherwise, <c>false</c>.
        /// </value>
        public bool Custom
        {
            get
            {
                // A field counts as custom only when LogicalName equals the text of true, ignoring
                // case. A field built with a real logical name is therefore never custom unless
                // that name happens to read as true, and a null LogicalName is treated as not
                // custom.
                return LogicalName != null && LogicalName.Equals(true.ToString(), StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The display name is the text shown wherever the field is turned into a string, such
            // as in list controls.
            return Name;
        }

        /// <summary>
        /// Returns the <see cref="T:System.TypeCode" /> for this instance.
        /// </summary>
        /// <returns>
        /// The enumerated constant that is the <see cref="T:System.TypeCode" /> of the class or value type that implements this interface.
        /// </returns>
        public TypeCode GetTypeCode()
        {
            // Only ToString, ToString(IFormatProvider) and ToType return anything tied to the
            // field. Every numeric, boolean, char and date conversion returns the zero or default
            // value of its type, whatever the field holds.
            return TypeCode.Object;
        }
        /// <summary>
        /// Converts to boolean.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <returns></returns>
        public bool ToBoolean(IFormatProvider provider)
        {
            return false;
        }
        /// <summary>
        /// Converts to byte.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <returns></returns>
        public Byte ToByte(IFormatProvider provider)
        {
            return 0;
        }
        /// <summary>
        /// Converts to char.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <returns></returns>
        public char ToChar(IFormatProvider provider)
        {
            return '\0';
        }
        /// <summary>
        /// Converts to datetime.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <returns></returns>
        public DateTime ToDateTime(IFormatProvider provider)
        {
            return new DateTime();
        }
        /// <summary>
        /// Converts to decimal.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <returns></returns>
        public decimal ToDecimal(IFormatProvider provider)
        {
            return decimal.Zero;
        }
        /// <summary>
        /// Converts to double.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <returns></returns>
        public double ToDouble(IFormatProvider provider)
        {
            return 0;
        }
        /// <summary>
        /// Converts to int16.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <returns></returns>
        public short ToInt16(IFormatProvider provider)
        {
            return 0;
        }
        /// <summary>
        /// Converts to int32.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <returns></returns>
        public int ToInt32(IFormatProvider provider)
        {
            return 0;
        }
        /// <summary>
        /// Converts to int64.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <returns></returns>
        public long ToInt64(IFormatProvider provider)
        {
            return 0;
        }
        /// <summary>
        /// Converts to sbyte.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <returns></returns>
        public sbyte ToSByte(IFormatProvider provider)
        {
            return 0;
        }
        /// <summary>
        /// Converts to single.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <returns></returns>
        public float ToSingle(IFormatProvider provider)
        {
            return 0;
        }
        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <returns></returns>
        public string ToString(IFormatProvider provider)
        {
            return Name;
        }
        /// <summary>
        /// Converts to type.
        /// </summary>
        /// <param name="conversionType">Type of the conversion.</param>
        /// <param name="provider">The provider.</param>
        /// <returns></returns>
        public object ToType(Type conversionType, IFormatProvider provider)
        {
            // The instance is returned as it is, whatever conversion type is asked for, so a
            // conversion to any other type yields the same CobraField.
            return this;
        }
        /// <summary>
        /// Converts to uint16.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <returns></returns>
        public UInt16 ToUInt16(IFormatProvider provider)
        {
            return 0;
        }
        /// <summary>
        /// Converts to uint32.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <returns></returns>
        public UInt32 ToUInt32(IFormatProvider provider)
        {
            return 0;
        }
        /// <summary>
        /// Converts to uint64.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <returns></returns>
        public UInt64 ToUInt64(IFormatProvider provider)
        {
            return 0;
        }
    }

    /// <summary>
    /// Implements the integration configuration.
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType(typeof(DocumentConfigurations))]
    [KnownType(typeof(IPrincipal))]
    [KnownType(typeof(ELOUser))]
    [KnownType(typeof(Dictionary<IPrincipal, ELOUser>))]
    public class Configuration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Configuration"/> class.
        /// </summary>
        public Configuration()
        {
            // These defaults apply only when the class is built through this constructor; a
            // serializer that skips constructors leaves any member missing from the stored data at
            // its type default instead.
            DocumentConfigurations = new DocumentConfigurations();
            LicenseServerURL = "localhost";
            // The licence server defaults to this machine on this port, so a new configuration
            // names a licence server before any setting is made.
            LicenseServerPort = 6666;
            // Empty strings rather than null mean the index server address and login name can be
            // read as text without a null check until they are set.
            IndexserverURL = string.Empty;
            IndexserverUsername = string.Empty;
            IndexserverUseSSO = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="IndexserverUseSSO"/>.
        /// </summary>
        /// <value>
        /// The indexserver use SSO.
        /// </value>
        [DataMember]
        public bool IndexserverUseSSO { get; set; }

        /// <summary>
        /// The only data member for the password, so a serialized configuration carries it
        /// encrypted alone.
        /// </summary>
        [DataMember]
        private string indexserverPassword;

        /// <summary>
        /// Gets or sets IndexserverPassword.
        /// </summary>
        /// <value>
        /// The indexserver password.
        /// </value>
        /// <remarks>
        /// Used for legacy connection string to not break user connections
        /// </remarks>
        public string IndexserverPassword
        {
            // The backing field holds only the encrypted form; every read decrypts it and every
            // write encrypts it, so serializers, which go through the field, see ciphertext while
            // callers of this property see plain text.
            get { return PlugInParameters.Decrypt(indexserverPassword); }
            set { indexserverPassword = PlugInParameters.Encrypt(value); }
        }

        /// <summary>
        /// The indexserver Username.
        /// </summary>
        /// <value>
        /// The indexserver Username.
        /// </value>
        [DataMember]
        public string IndexserverUsername { get; set; }

        /// <summary>
        /// Gets or sets IndexserverURL.
        /// </summary>
        /// <value>
        /// The indexserver URL.
        /// </value>
        [DataMember]
        public string IndexserverURL { get; set; }

        /// <summary>
        /// Gets or sets LicenseServerPort.
        /// </summary>
        /// <value>
        /// The license server port.
        /// </value>
        [DataMember]
        public int LicenseServerPort { get; set; }

        /// <summary>
        /// Gets or sets LicenseServerURL.
        /// </summary>
        /// <value>
        /// The license server URL.
        /// </value>
        [DataMember]
        public string LicenseServerURL { get; set; }

        /// <summary>
        /// Gets or sets DocumentConfigurations.
        /// </summary>
        /// <value>
        /// The document configurations.
        /// </value>
        [DataMember]
        public DocumentConfigurations DocumentConfigurations { get; set; }

        /// <summary>
        /// Gets or sets the archive path (folders separated by ¶) for serial-letter main documents.
        /// </summary>
        [DataMember]
        public string ArchiveSerialMasterDocPath { get; set; }

        /// <summary>
        /// Gets or sets the user group pairings.
        /// </summary>
        /// <value>
        /// The user group pairings.
        /// </value>
        [DataMember]
        private Dictionary<string, ELOUser> _userGroupPairings = new Dictionary<string, ELOUser>();

        /// <summary>
        /// Gets or sets the user group pairings.
        /// </summary>
        /// <value>
        /// The user group pairings.
        /// </value>
        public Dictionary<string, ELOUser> UserGroupPairings
        {
            // The getter hands out the live dictionary, so callers add, change and remove pairings
            // in place rather than by assigning a new dictionary.
            get
            {
                return _userGroupPairings;
            }
            // Assignments are ignored, so the property keeps returning the dictionary created with
            // the field or the one a serializer wrote into the field directly.
            set
            {
            }
        }
    }
}
