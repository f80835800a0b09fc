/*
 * Holds the settings of one routing rule: an identifier and description, an active flag, LDAP
 * connection details, a priority, paired condition and list values for recipients, sender, sender
 * groups, subject and headers, and address space settings. DeepCopy builds a new rule whose lists
 * are new instances, so changing the copy's lists or address space entries leaves the source
 * unchanged. Strings, flags and condition values are assigned directly, which is harmless because
 * .NET strings are immutable. A newly constructed rule has no null strings or lists.
 */
using System.Collections.Generic;

namespace PelsaRix.Config
{
  public class RouterRule
  {
    public string Uid { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public bool IsActive { get; set; } = true;

    public bool IsLdapAuthenticationRequired { get; set; }

    public bool IsUseDistinguishedName { get; set; }

    public bool UseDefaultDnsDomain { get; set; } = true;

    public string LdapPassword { get; set; } = string.Empty;

    public string LdapRootDistinguishedName { get; set; } = string.Empty;

    public string LdapServer { get; set; } = string.Empty;

    public string LdapUser { get; set; } = string.Empty;

    public int Priority { get; set; }

    public RecipientConditions RecipientCondition { get; set; }

    public List<string> RecipientPatternList { get; set; } = new List<string>();

    public SenderConditions SenderCondition { get; set; }

    public string SenderPattern { get; set; } = "*";

    public GroupConditions SenderGroupCondition { get; set; }

    public List<string> SenderGroupList { get; set; } = new List<string>();

    public SubjectConditions SubjectCondition { get; set; }

    public List<string> SubjectPatternList { get; set; } = new List<string>();

    public HeaderConditions HeaderCondition { get; set; }

    public List<string> HeaderContainsList { get; set; } = new List<string>();

    /// <summary>
    /// Copies each string reference into a new list, which is enough to make the copy independent
    /// because strings are immutable. Order and duplicates are kept, and a null input list makes
    /// the foreach throw NullReferenceException.
    /// </summary>
    private static List<string> DeepCopyStringList( List<string> inputList )
    {
      var outPutList = new List<string>();
      foreach ( string it in inputList )
      {
        outPutList.Add( it );
      }
      return outPutList;
    }

    /// <summary>
    /// Rebuilds each entry with the AddressSpaceConfig constructor from its RecipientPattern and
    /// AddressSpace, so the result shares no entry objects with the input. Order is kept, and a
    /// null input list throws.
    /// </summary>
    private static List<AddressSpaceConfig> DeepCopyAsList( List<AddressSpaceConfig> inputList )
    {
      var outPutList = new List<AddressSpaceConfig>();
      foreach ( AddressSpaceConfig it in inputList )
      {
        outPutList.Add( new AddressSpaceConfig( it.RecipientPattern, it.AddressSpace ) );
      }
      return outPutList;
    }

    /// <summary>
    /// Every property and public field of the class is assigned here, including the fields
    /// SbrHeader and AddressSpaceList. A member added to the class must also be added here, or the
    /// copy will hold that member's default value.
    /// </summary>
    public RouterRule DeepCopy()
    {
      return new RouterRule
      {
        Uid = this.Uid,
        Description = this.Description,
        IsActive = this.IsActive,
        IsLdapAuthenticationRequired = this.IsLdapAuthenticationRequired,
        IsUseDistinguishedName = this.IsUseDistinguishedName,
        UseDefaultDnsDomain = this.UseDefaultDnsDomain,
        ProcessRecipientSeparately = this.ProcessRecipientSeparately,
        LdapPassword = this.LdapPassword,
        LdapRootDistinguishedName = this.LdapRootDistinguishedName,
        LdapServer = this.LdapServer,
        LdapUser = this.LdapUser,
        Priority = this.Priority,
        RecipientCondition = this.RecipientCondition,
        RecipientPatternList = DeepCopyStringList( this.RecipientPatternList ),
        SenderCondition = this.SenderCondition,
        SenderPattern = this.SenderPattern,
        SenderGroupCondition = this.SenderGroupCondition,
        SenderGroupList = DeepCopyStringList( this.SenderGroupList ),
        SubjectCondition = this.SubjectCondition,
        SubjectPatternList = DeepCopyStringList( this.SubjectPatternList ),
        HeaderCondition = this.HeaderCondition,
        HeaderContainsList = DeepCopyStringList( this.HeaderContainsList ),
        AddressSpaceList = DeepCopyAsList( this.AddressSpaceList ),
        IsPreventDeadLoop = this.IsPreventDeadLoop,
        SbrHeader = this.SbrHeader,
        AddressSpace = this.AddressSpace
      };
    }

    public bool IsPreventDeadLoop { get; set; }

    public bool ProcessRecipientSeparately { get; set; }

    public string SbrHeader = string.Empty;

    /// <summary>
    /// This is a public field, not a property. DeepCopy rebuilds each of its entries, while the
    /// single AddressSpace string below is copied as is.
    /// </summary>
    public List<AddressSpaceConfig> AddressSpaceList = new List<AddressSpaceConfig>();

    public string AddressSpace { get; set; } = string.Empty;
  }
}
