/*
 * A postbox item that displays its Name, or its FileName when Name is blank.
 */
namespace velneVo.ELO
{
    class PostboxEntry
    {
        public string Name;
        public int Line;
        public string FileName;

        public override string ToString()
        {
            return string.IsNullOrWhiteSpace(Name) ? FileName : Name;
        }
    }
}
