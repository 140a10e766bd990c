/*
 * Plain data holder for an array of error message strings.
 */
using UnityEngine;

namespace DefaultNamespace
{
    [JetBrains.Annotations.UsedImplicitly]
    public class ProductDatabaseRequestErrorResponseDto
    {
        public string[] errors;
    }
}
