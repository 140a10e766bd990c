namespace EvleNor
{
    // TargetPlatform and ReleaseType are declared in the generated BuildInfo.cs.
}
