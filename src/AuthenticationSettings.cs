/*
 * Maps an authentication configuration section and a separate notification section onto typed
 * System.Configuration classes. AuthenticationSettings groups three named collections of identity
 * stores (Active Directory, ADFS and SAML) with one LoginSettings element. NotificationSettings
 * wraps a single NotificationSetting element. Each collection is a BasicMap whose entries appear
 * as Store child elements keyed by their Name attribute, so a caller loads the section once
 * through the configuration system and then picks a store by name. Every property is a thin typed
 * accessor over the base element's property bag, so attribute text is converted by
 * System.Configuration, not by this code.
 */
using System.Configuration;

namespace Tormevo.PowerCampus.Administration
{
   /// <summary>
   /// BasicMap with AddItemName "Store" means each entry is written directly as a Store child
   /// element, without add, remove or clear directives. CreateNewElement turns each entry into an
   /// ActiveDirectoryStore.
   /// </summary>
   [ConfigurationCollection(typeof(ActiveDirectoryStore), AddItemName = "Store", CollectionType = ConfigurationElementCollectionType.BasicMap)]
   public class ActiveDirectory : ConfigurationElementCollection
   {
      /// <summary>
      /// Hides the base string indexer, so a string here looks up a store by its Name key instead
      /// of reading a configuration attribute. BaseGet yields null when no store has that name, so
      /// callers must check the result.
      /// </summary>
      public new ActiveDirectoryStore this[string index]
      {
         get { return (ActiveDirectoryStore)BaseGet(index); }
      }
      /// <summary>
      /// Called by the configuration system for each Store element it reads; the empty element
      /// returned here is then filled from that element's attributes.
      /// </summary>
      protected override ConfigurationElement CreateNewElement()
      {
         return new ActiveDirectoryStore();
      }

      /// <summary>
      /// Name is the key that both the indexer and the configuration system use, so the indexer can
      /// return only one store per name. The cast holds because CreateNewElement only ever creates
      /// ActiveDirectoryStore entries.
      /// </summary>
      protected override object GetElementKey(ConfigurationElement element)
      {
         return ((ActiveDirectoryStore)element).Name;
      }
   }

   /// <summary>
   /// One Active Directory store entry. Each property reads and writes the attribute with the same
   /// name through the base indexer, and no property has a declared default.
   /// </summary>
   public class ActiveDirectoryStore : ConfigurationElement
   {
      [ConfigurationProperty("Container")]
      public string Container
      {
         get { return ((string)this["Container"]); }
         set { this["Container"] = value; }
      }
      [ConfigurationProperty("Name")]
      public string Name
      {
         get { return ((string)this["Name"]); }
         set { this["Name"] = value; }
      }
      [ConfigurationProperty("Password")]
      public string Password
      {
         get { return ((string)this["Password"]); }
         set { this["Password"] = value; }
      }
      [ConfigurationProperty("Server")]
      public string Server
      {
         get { return ((string)this["Server"]); }
         set { this["Server"] = value; }
      }
      [ConfigurationProperty("User")]
      public string User
      {
         get { return ((string)this["User"]); }
         set { this["User"] = value; }
      }
   }

   /// <summary>
   /// Same layout as ActiveDirectory: Store child elements, keyed by Name, each created as an
   /// ADFSStore.
   /// </summary>
   [ConfigurationCollection(typeof(ADFSStore), AddItemName = "Store", CollectionType = ConfigurationElementCollectionType.BasicMap)]
   public class ADFS : ConfigurationElementCollection
   {
      /// <summary>
      /// Returns null when no ADFS store has this name.
      /// </summary>
      public new ADFSStore this[string index]
      {
         get { return (ADFSStore)BaseGet(index); }
      }
      protected override ConfigurationElement CreateNewElement()
      {
         return new ADFSStore();
      }

      /// <summary>
      /// The key is Name, so lookups through the indexer above match this attribute exactly as it
      /// is written.
      /// </summary>
      protected override object GetElementKey(ConfigurationElement element)
      {
         return ((ADFSStore)element).Name;
      }
   }

   /// <summary>
   /// One ADFS store entry; all three attributes are plain strings with no declared default.
   /// </summary>
   public class ADFSStore : ConfigurationElement
   {
      [ConfigurationProperty("MetadataAddress")]
      public string MetadataAddress
      {
         get { return ((string)this["MetadataAddress"]); }
         set { this["MetadataAddress"] = value; }
      }
      [ConfigurationProperty("Name")]
      public string Name
      {
         get { return ((string)this["Name"]); }
         set { this["Name"] = value; }
      }
      [ConfigurationProperty("WtRealm")]
      public string WtRealm
      {
         get { return ((string)this["WtRealm"]); }
         set { this["WtRealm"] = value; }
      }
   }

   /// <summary>
   /// Root of the authentication section. Each property is a nested element, and the configuration
   /// system creates an empty instance when that element is absent, so the three store collections
   /// read as empty rather than null.
   /// </summary>
   public class AuthenticationSettings : ConfigurationSection
   {
      [ConfigurationProperty("ActiveDirectory")]
      public ActiveDirectory ActiveDirectory
      {
         get { return (ActiveDirectory)this["ActiveDirectory"]; }
         set { this["ActiveDirectory"] = value; }
      }

      [ConfigurationProperty("ADFS")]
      public ADFS ADFS
      {
         get { return (ADFS)this["ADFS"]; }
         set { this["ADFS"] = value; }
      }

      [ConfigurationProperty("LoginSettings")]
      public LoginSettings LoginSettings
      {
         get { return (LoginSettings)this["LoginSettings"]; }
         set { this["LoginSettings"] = value; }
      }

      [ConfigurationProperty("SAML")]
      public SAML SAML
      {
         get { return (SAML)this["SAML"]; }
         set { this["SAML"] = value; }
      }
   }

   /// <summary>
   /// Login options. Each attribute has a declared default, so an element that leaves an attribute
   /// out still yields a usable value.
   /// </summary>
   public class LoginSettings : ConfigurationElement
   {
      /// <summary>
      /// The default is given as the string "false" and converted to bool by the configuration
      /// system, so a missing attribute reads as false.
      /// </summary>
      [ConfigurationProperty("EnablePortalSSO", DefaultValue = "false")]
      public bool EnablePortalSSO
      {
         get { return (bool)this["EnablePortalSSO"]; }
         set { this["EnablePortalSSO"] = value; }
      }

      /// <summary>
      /// Defaults to the empty string rather than null when the attribute is missing.
      /// </summary>
      [ConfigurationProperty("PortalSSOWhiteList", DefaultValue = "")]
      public string PortalSSOWhiteList
      {
         get { return (string)this["PortalSSOWhiteList"]; }
         set { this["PortalSSOWhiteList"] = value; }
      }

      [ConfigurationProperty("UseMaskFirst", DefaultValue = "false")]
      public bool UseMaskFirst
      {
         get { return (bool)this["UseMaskFirst"]; }
         set { this["UseMaskFirst"] = value; }
      }

      /// <summary>
      /// The default "{0}" is a lone composite-format placeholder, so unless this attribute is set
      /// the mask contains nothing but the slot for its argument.
      /// </summary>
      [ConfigurationProperty("UserNameMask", DefaultValue = "{0}")]
      public string UserNameMask
      {
         get { return (string)this["UserNameMask"]; }
         set { this["UserNameMask"] = value; }
      }
   }

   /// <summary>
   /// Settings of the single notification element. Enabled is typed string here, unlike
   /// SAMLStore.Enabled, so its value reaches callers as raw text and is not converted to bool.
   /// </summary>
   public class NotificationSetting : ConfigurationElement
   {
      [ConfigurationProperty("BaseAddress")]
      public string BaseAddress
      {
         get { return ((string)this["BaseAddress"]); }
         set { this["BaseAddress"] = value; }
      }
      [ConfigurationProperty("Domain")]
      public string Domain
      {
         get { return ((string)this["Domain"]); }
         set { this["Domain"] = value; }
      }

      /// <summary>
      /// Raw attribute text: any parsing into a flag is left to the caller.
      /// </summary>
      [ConfigurationProperty("Enabled")]
      public string Enabled
      {
         get { return ((string)this["Enabled"]); }
         set { this["Enabled"] = value; }
      }
      [ConfigurationProperty("Password")]
      public string Password
      {
         get { return ((string)this["Password"]); }
         set { this["Password"] = value; }
      }
      [ConfigurationProperty("UserName")]
      public string UserName
      {
         get { return ((string)this["UserName"]); }
         set { this["UserName"] = value; }
      }
   }

   /// <summary>
   /// Separate configuration section that holds exactly one NotificationSetting element.
   /// </summary>
   public class NotificationSettings : ConfigurationSection
   {
      [ConfigurationProperty("NotificationSetting")]
      public NotificationSetting NotificationSetting
      {
         get { return (NotificationSetting)this["NotificationSetting"]; }
         set { this["NotificationSetting"] = value; }
      }
   }

   /// <summary>
   /// Same layout as the other store collections: Store child elements keyed by Name, each created
   /// as a SAMLStore.
   /// </summary>
   [ConfigurationCollection(typeof(SAMLStore), AddItemName = "Store", CollectionType = ConfigurationElementCollectionType.BasicMap)]
   public class SAML : ConfigurationElementCollection
   {
      /// <summary>
      /// Returns null when no SAML store has this name.
      /// </summary>
      public new SAMLStore this[string index]
      {
         get { return (SAMLStore)BaseGet(index); }
      }
      protected override ConfigurationElement CreateNewElement()
      {
         return new SAMLStore();
      }

      protected override object GetElementKey(ConfigurationElement element)
      {
         return ((SAMLStore)element).Name;
      }
   }

   /// <summary>
   /// One SAML store entry. Most attributes are strings, but Enabled is typed bool and
   /// SamlClockSkew is typed int, so those two are converted by the configuration system when read.
   /// </summary>
   public class SAMLStore : ConfigurationElement
   {
      [ConfigurationProperty("ApplicationLogoutPath")]
      public string ApplicationLogoutPath
      {
         get { return ((string)this["ApplicationLogoutPath"]); }
         set { this["ApplicationLogoutPath"] = value; }
      }
      [ConfigurationProperty("Enabled")]
      public bool Enabled
      {
         get { return ((bool)this["Enabled"]); }
         set { this["Enabled"] = value; }
      }
      [ConfigurationProperty("EncryptedClaims")]
      public string EncryptedClaims
      {
         get { return ((string)this["EncryptedClaims"]); }
         set { this["EncryptedClaims"] = value; }
      }
      [ConfigurationProperty("IdentityProviderIssuer")]
      public string IdentityProviderIssuer
      {
         get { return ((string)this["IdentityProviderIssuer"]); }
         set { this["IdentityProviderIssuer"] = value; }
      }
      [ConfigurationProperty("IdentityProviderPublicKeyFilename")]
      public string IdentityProviderPublicKeyFilename
      {
         get { return ((string)this["IdentityProviderPublicKeyFilename"]); }
         set { this["IdentityProviderPublicKeyFilename"] = value; }
      }
      [ConfigurationProperty("IdentityProviderUrl")]
      public string IdentityProviderUrl
      {
         get { return ((string)this["IdentityProviderUrl"]); }
         set { this["IdentityProviderUrl"] = value; }
      }
      /// <summary>
      /// Key attribute used by SAML.GetElementKey and by the indexer lookup.
      /// </summary>
      [ConfigurationProperty("Name")]
      public string Name
      {
         get { return ((string)this["Name"]); }
         set { this["Name"] = value; }
      }
      [ConfigurationProperty("ProxyUsername")]
      public string ProxyUsername
      {
         get { return ((string)this["ProxyUsername"]); }
         set { this["ProxyUsername"] = value; }
      }
      [ConfigurationProperty("SamlClockSkew")]
      public int SamlClockSkew
      {
         get { return ((int)this["SamlClockSkew"]); }
         set { this["SamlClockSkew"] = value; }
      }
      [ConfigurationProperty("ServiceProviderBaseUrl")]
      public string ServiceProviderBaseUrl
      {
         get { return ((string)this["ServiceProviderBaseUrl"]); }
         set { this["ServiceProviderBaseUrl"] = value; }
      }
      [ConfigurationProperty("ServiceProviderId")]
      public string ServiceProviderId
      {
         get { return ((string)this["ServiceProviderId"]); }
         set { this["ServiceProviderId"] = value; }
      }
      [ConfigurationProperty("ServiceProviderPrivateKeyFilename")]
      public string ServiceProviderPrivateKeyFilename
      {
         get { return ((string)this["ServiceProviderPrivateKeyFilename"]); }
         set { this["ServiceProviderPrivateKeyFilename"] = value; }
      }
      [ConfigurationProperty("ServiceProviderPrivateKeyPassword")]
      public string ServiceProviderPrivateKeyPassword
      {
         get { return ((string)this["ServiceProviderPrivateKeyPassword"]); }
         set { this["ServiceProviderPrivateKeyPassword"] = value; }
      }
      [ConfigurationProperty("ServiceProviderSsoPath")]
      public string ServiceProviderSsoPath
      {
         get { return ((string)this["ServiceProviderSsoPath"]); }
         set { this["ServiceProviderSsoPath"] = value; }
      }
      [ConfigurationProperty("UserNameClaim")]
      public string UserNameClaim
      {
         get { return ((string)this["UserNameClaim"]); }
         set { this["UserNameClaim"] = value; }
      }
   }
}
