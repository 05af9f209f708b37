/*
 * Carries a list of CheckPoint components as a single value.
 */
using System.Collections.Generic;

public struct CheckPointStruct
{
    public List<CheckPoint> checkpoints;
}
