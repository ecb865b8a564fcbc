/*
 * Empty abstract CGui base that adds no members.
 */
using UnityEngine;
using EVENTS;

namespace IXNOTOR {
    public abstract class CGuiLayout : CGui {
    }

} // namespace IXNOTOR
