/*
 * Names an ELO variant, or none; NoELO, listed first, has value zero and is the default.
 */
namespace velneVo.ELO
{
    internal enum ELOVersion
    {
        NoELO,
        ELOprofessional,
        ELOoffice,
    }
  
}
