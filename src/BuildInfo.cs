/*
 * Plain data holder for build metadata fields, with no behavior.
 */
using System;

public class XmlBuildInfo
{
    public Guid BuildId;
    public string DefaultEdition;
    public int MainBundleVersion;
    public string ProductIdentifier;
    public string SubBuildTarget;
    public string SvnRevision;
}
