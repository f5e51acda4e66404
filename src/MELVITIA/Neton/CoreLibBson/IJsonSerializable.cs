namespace MELVITIA.Neton.CoreLibBson {
    /// <summary>
    /// Marks a class whose BSON form carries its short type name in "@customType", so that the
    /// other side can rebuild it as that type. It has no members.
    /// </summary>
    public interface IJsonSerializable
    {
    }
}
