namespace Welnevel.Ags.Model.Enums
{
    /// <summary>
    /// Service types as the REST API names them in URLs and catalogs.
    /// </summary>
    public enum AgsServiceTypeEnum
    {
        MapServer,
        FeatureServer,
        ImageServer,
        GPServer,
        GeocodeServer,
        GeometryServer,
        GeoDataServer,
        GlobeServer,
        NAServer,
        MobileServer,
        SceneServer,
        StreamServer,
        VectorTileServer
    }
}
