/*
 * Starts a print of the active cut job's media area, then moves to the printing page, or navigates
 * back to the previous page.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using DraveBex.Cutting;
using DraveBex.Models;
using DraveBex.Models.MatActTool;
using DraveBex.ViewModels.MatActTool;

namespace DraveBex.ViewModels.Send;

internal partial class PrintInfoViewModel : ViewModelBase
{
	private readonly ICutJobManager cutJobManager;
	private readonly Printing print;

	public PrintInfoViewModel(ICutJobManager cutJobManager) : base()
	{
		this.cutJobManager = cutJobManager;
		this.print = new Printing();
	}

	[RelayCommand]
	private Task Print()
	{
		var cutJob = cutJobManager.ActiveCutJob;
		var cuttingMat = cutJob.CuttingMat;
		var cutter = cutJob.GetCutter;
		// Both flags are read from the active job when the command runs, so they reflect the mat
		// and cutter chosen at that moment.
		bool isNone = cuttingMat.IsNoneAndNotProtector;
		bool isCameoProMk2 = cutter.IsCameoProMk2;
		print.Print(cutJob.MediaSpec.MediaRect, isNone, isCameoProMk2);
		return NavigationService.NavigateToAsync<PrintingViewModel>();
	}

	public async void BackToArrange()
	{
		await NavigationService.GoBackAsync();
	}
}
