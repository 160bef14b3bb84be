using System.Windows.Interop;

using OptimizeManager.interop;
using BrineLia;
using BrineLia;
using ORWizard.Views;

namespace ORWizard
{
}
