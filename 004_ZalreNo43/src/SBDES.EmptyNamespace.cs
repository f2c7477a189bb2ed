using System.Windows.Forms;
using SBUtils;

namespace SBDES
{}
