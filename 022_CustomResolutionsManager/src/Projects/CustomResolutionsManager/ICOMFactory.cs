/*
 * Defines a factory contract with one method returning an untyped Object.
 */
using System;

namespace CustomResolutionsManager
{
    public interface ICOMFactory
    {
        Object CreateInstance();
    }
}
