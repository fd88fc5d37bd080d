/*
 * Two scheduler jobs turn PLC signals into AGV transport tasks, storing them through repositories
 * that share one VOLContext per call. Each method has its own static int flag, swapped with
 * Interlocked.Exchange, so a call that overlaps a running one returns at once, and the flag is
 * cleared in finally. ZF_InOut_Djjk polls a fixed list of source positions against one target
 * location. It checks PLC signals, location states and the newest stock record, then inside a lock
 * and a database transaction writes an outbound task and marks both locations Inbounding.
 * ZF_KPHLX_DownTask reads lift call signals for two return-line addresses and writes WaitBind
 * empty-pallet tasks toward "nou".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DORDEBEX_Common;
using DORDEBEX_Common.Tools;
using DORDEBEX_Core;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Core.Utilities;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services;
using DORDEBEX_Services.Repositories;
using DORDEBEX_Services.Services;
using TORVOBEX.WCSClient;

namespace TORVOBEX.Jobs
{
	public partial class EquipmentExecutor : SchedulerExecuteBase
	{
		
		/// <summary>
		/// 正极大极卷库入口接驳台trigger任务
		/// </summary>
        public static void ZF_InOut_Djjk()
        {
            // Exchange returns the previous value: 0 means no run was in progress, so this call
            // takes the flag and proceeds; 1 means a run is still active, so this call does
            // nothing.
            if (Interlocked.Exchange(ref _readZFINOUTSignalso, 1) == 0)
            {
                try
                {
                    // Every repository below is built on this one context, so the task insert and
                    // both location updates in the transaction go through the same connection.
                    VOLContext dbContext = new VOLContext();
                    WebResponseContent content = new WebResponseContent();
                    dt_task_numberRepository tasknumberRep = new dt_task_numberRepository(dbContext);
                    dt_task_numberService tasknumber = new dt_task_numberService(tasknumberRep);
                    base_ware_locationRepository locRepository = new base_ware_locationRepository(dbContext);
                    base_routing_tableRepository rouRepository = new base_routing_tableRepository(dbContext);
                    bill_pda_groupdiskRepository groupdiskRepository = new bill_pda_groupdiskRepository(dbContext);
                    dt_agvtaskRepository agvRepository = new dt_agvtaskRepository(dbContext);
                    bill_group_stockRepository stockRepository = new bill_group_stockRepository(dbContext);

                    // Source positions are scanned in this order, and each is offered to the
                    // single target ZJXL-JJK001; the first one that passes every check and the MES
                    // reservation gets the task.
                    List<string> adds = new List<string>()
                    {
                        "ZJSL-FQHCJ001","ZJSL-TBHCJ007",
							 "ZJSL-TBHCJ008","ZJSL-TBHCJ009",
							 "ZJSL-TBHCJ010","ZJSL-TBHCJ011",
							 "ZJSL-TBHCJ012","ZJSL-TBHCJ001",
							 "ZJSL-TBHCJ002","ZJSL-TBHCJ003",
							 "ZJSL-TBHCJ004","ZJSL-TBHCJ005",
							 "ZJSL-TBHCJ006","ZJSL-QXHCJ001",
							 "ZJSL-QXHCJ002","ZJSL-GYHCJ001",
							 "ZJSL-GYHCJ002","ZJSL-GYHCJ003",
							 "ZJSL-FQHCJ002"
                    };
                    PLCClient client = null;
                    string toadd = "";
                    // A matching task only produces a log line here; the loop below still runs
                    // either way.
                    if (agvRepository.FindFirst(f =>(f.agv_toaddress.Contains("JJK") && f.agv_fromaddress.Contains("ZJ")
							||(f.agv_fromaddress == "nou" && f.agv_toaddress.Contains("HCJ") && f.agv_toaddress.Contains("ZJ"))) ) != null)
                    {
						WriteLog.Info("ZF_InOut_Djjk").Write("正极大极卷库有正在执行的任务" + DateTime.Now.ToString(), nameof(ZF_InOut_Djjk));
					}
					toadd = "ZJXL-JJK001";
					foreach (var hcj in adds)
					{
						
						// The client is looked up again on every iteration; if no client has this
						// name, every position is skipped with no log.
						client = WCSService.Clients.Find(v => v.PLCName == "正极1号AGV");
						if (client != null)
						{
							// Target signal "2" skips this source; since toadd does not change
							// inside the loop, it then skips every remaining source too, at the
							// cost of one PLC read each.
							string toaddsignal = client.ReadValue(ConveyorLineInfoDBName.PLCAgvClientSendOutputToWMSInfo.ToString(), toadd).ToString();
							if (toaddsignal == "2")
							{
								continue;
							}

							string pickState = client.ReadValue(ConveyorLineInfoDBName.PLCAgvClientSendOutputToWMSInfo.ToString(), hcj).ToString();
							// The source state is recorded together with the target signal before
							// it is used to decide anything.
							GetEquipmentInfo(toadd, hcj + "的货位状态是" + pickState, "", "", toaddsignal);
							// Source state "1" skips this source; any other value lets it go on to
							// the database checks.
							if (pickState == "1")
							{
								continue;
							}

							// location is the source row matched by upper_code; stock is its
							// newest record by created_time, or null if it has none, in which case
							// nothing is created for this source.
							base_ware_location location = locRepository.FindFirst(v => v.upper_code == hcj);
							var stock = stockRepository.Find(v => v.location_id == location.id).OrderByDescending(v => v.created_time).FirstOrDefault(); ;
							// loc is the target, matched on both its upper and down codes.
							var loc = locRepository.FindFirst(f => f.upper_code == "ZJSL-JJK001" && f.down_code == "ZJXL-JJK001");

							if (stock != null)
							{
								// Every position in the list contains "ZJ" and one of QX, TB, FQ
								// or GY, so exactly one branch applies; each requires one
								// particular status field of the stock record to be non-empty
								// before the pallet may move.
								if (hcj.Contains("QX") && hcj.Contains("ZJ"))
								{
									if (string.IsNullOrEmpty(stock.TB_Status)) { continue; }

								}
								else if (hcj.Contains("TB") && hcj.Contains("ZJ"))
								{
									if (string.IsNullOrEmpty(stock.TB_Status)) { continue; }
								}
								else if (hcj.Contains("FQ") && hcj.Contains("ZJ"))
								{
									if (string.IsNullOrEmpty(stock.GY_Status)) { continue; }

								}
								else if (hcj.Contains("GY") && hcj.Contains("ZJ"))
								{
									if (string.IsNullOrEmpty(stock.QX_Status)) { continue; }

								}

								// Locking on the shared requestJJK object serializes the Free
								// check and the task write with any other code that locks the same
								// object, so two callers cannot both claim the target while it is
								// still Free.
								lock(requestJJK)
								{
									// The target must be Free and the source Stored, and the stock
									// row needs both a barcode and a material status, before a
									// task is written.
									if (loc.location_state == LocationStateEnum.Free.ToString())
									{
										if (location.location_state == LocationStateEnum.Stored.ToString() && stock.BarCode != null && stock.MaterialStatus != null)
										{
											// The MES reservation, the insert and both updates run
											// as one transaction callback; the returned
											// WebResponseContent reports whether it went through.
											locRepository.DbContextBeginTransaction(() =>
											{
												//位置预约
												if (MESAPIInvoke.PreTask(MESStationType.PreProOutPreTask) == null)
												{
													// With no reservation the callback returns before
													// the insert, so no task is written and neither
													// location changes state.
													return WebResponseContent.Instance.Error("正极大极卷库不通过入库申请");
												}
												// The task takes its barcode and material type from
												// the stock row, its source from hcj and its AGV
												// code from the client, and gets Level3 priority and
												// a number made of "KH-" plus the next value from
												// the KH counter.
												dt_agvtask agvTask = new dt_agvtask()
												{
													agv_materbarcode = stock.BarCode,
													agv_barcode = "",
													agv_code = client.PLCName,
													agv_createtime = DateTime.Now,
													agv_fromaddress = hcj,
													agv_grade = (int)OrderLevelEnum.Level3,
													agv_materielid = stock.MaterialType,
													agv_qty = 1,
													agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, (int)TaskNumberType.KH),
													agv_taskstate = TaskStatusEnum.Create.ToString(),
													agv_tasktype = TaskTypeEnum.TaskType_Outbound.ToString(),
													agv_toaddress = toadd,
													agv_userid = "WCS",
													agv_worktype = (int)AGVWorkTypeEnum.Car
												};
												agvRepository.Add(agvTask, true);
												WriteLog.Info("ZF_InOut_Djjk").Write("ZF_InOut_Djjk" + agvTask.agv_tasknum + stock.BarCode + DateTime.Now.ToString(), nameof(ZF_InOut_Djjk));
												// Moving both ends to Inbounding is what stops later
												// iterations and later runs from sending another
												// pallet here, because they require the target to be
												// Free.
												location.location_state = LocationStateEnum.Inbounding.ToString();
												loc.location_state = LocationStateEnum.Inbounding.ToString();

												locRepository.Update(loc, true);
												locRepository.Update(location, true);
												return WebResponseContent.Instance.OK();
											});
										}
									}

								}


							}
						}
					}
                }
                catch (Exception ex)
                {
                    // Any exception from the PLC reads, queries or transaction ends the whole scan
                    // here; the finally block still clears the flag.
                    WriteLog.Info("ZF_InOut_Djjk").Write("ZF_InOut_Djjk" + ex.Message + DateTime.Now.ToString(), nameof(ZF_InOut_Djjk));
                }
                finally
                {
                    // 重置标志为 0
                    Interlocked.Exchange(ref _readZFINOUTSignalso, 0);
                }
            }
        }
		/// <summary>
		/// 正极空托盘下线任务
		/// </summary>
		public static void ZF_KPHLX_DownTask()
		{
            // Same reentry guard as above, with a separate flag, so the two jobs can run at the
            // same time.
            if (Interlocked.Exchange(ref _readKPHLSignalso, 1) == 0)
            {
                try
                {
                    VOLContext dbContext = new VOLContext();

                    dt_task_numberRepository tasknumberRep = new dt_task_numberRepository(dbContext);
                    dt_task_numberService tasknumber = new dt_task_numberService(tasknumberRep);
                    dt_agvtaskRepository agvRepository = new dt_agvtaskRepository(dbContext);
                    List<string> adds = new List<string>();
                    // The Z address is served by the 501 signal set below and the F address by the
                    // 601 set.
                    adds.Add("ZJXL-KPHLX001");
                    adds.Add("FJXL-KPHLX001");
                    foreach (var toadd in adds)
                    {
                        // While a task from this address is open, the pallet the flag reports
                        // already has its task.
                        if (agvRepository.FindFirst(f => f.agv_fromaddress == toadd) != null)
                        {
                            continue;
                        }
                        // Both addresses read from the same lift client, and its PLCDescroption is
                        // passed as the address for every read.
                        PLCClient client = WCSService.Clients.Find(v => v.PLCName == "正极提升机");
                        string isok = client.ReadValue(ConveyorLineInfoDBName.PLCCall501Put.ToString(), client.PLCDescroption).ToString();
                        string disok = client.ReadValue(ConveyorLineInfoDBName.PLCCall601Put.ToString(), client.PLCDescroption).ToString();
                        // bool.Parse runs before the Contains test, so isok must parse for both
                        // addresses; e.g. for FJXL-KPHLX001 with isok "True", Contains("Z") fails
                        // and control moves on to the disok branch.
                        if (bool.Parse(isok) && toadd.Contains("Z"))
                        {
                            string spallet1 = client.ReadValue(ConveyorLineInfoDBName.PLCCall501Back1.ToString(), client.PLCDescroption).ToString();
                            string spallet2 = client.ReadValue(ConveyorLineInfoDBName.PLCCall501TypeBack1.ToString(), client.PLCDescroption).ToString();
                            string spallet3 = client.ReadValue(ConveyorLineInfoDBName.PLCCall501TypeBack3.ToString(), client.PLCDescroption).ToString();
                            // A plain empty pallet takes precedence; the diaphragm pair is checked
                            // only when Back1 is false, and spallet3 must parse as an int matching
                            // SupplyPalletTypeEnum.Diaphragm.
                            if (bool.Parse(spallet1))
                            {
                                // The task starts in WaitBind with destination "nou", no barcodes
                                // and a fixed AGV code, numbered from the same KH counter as the
                                // inbound job.
                                dt_agvtask task = new dt_agvtask()
                                {
                                    agv_materbarcode = "",
                                    agv_barcode = "",
                                    agv_code = "负极2号AGV",
                                    agv_createtime = DateTime.Now,
                                    agv_fromaddress = toadd,
                                    agv_grade = (int)OrderLevelEnum.Level3,
                                    agv_materielid = "空托盘",
                                    agv_qty = 1,
                                    agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, (int)TaskNumberType.KH),
                                    agv_taskstate = TaskStatusEnum.WaitBind.ToString(),
                                    agv_tasktype = TaskTypeEnum.TaskType_Outbound.ToString(),
                                    agv_toaddress = "nou",
                                    agv_userid = "WCS",
                                    agv_worktype = 2
                                };
                                agvRepository.Add(task, true);
                                WriteLog.Info("ZF_KPHLX_DownTask").Write("ZF_KPHLX_DownTask" + task.agv_tasknum + DateTime.Now.ToString(), nameof(ZF_KPHLX_DownTask));

                            }
                            else if (bool.Parse(spallet2) && int.Parse(spallet3) == (int)SupplyPalletTypeEnum.Diaphragm)
                            {
                                // Identical to the task above except for the material id, which
                                // marks a diaphragm empty pallet.
                                dt_agvtask task = new dt_agvtask()
                                {
                                    agv_materbarcode = "",
                                    agv_barcode = "",
                                    agv_code = "负极2号AGV",
                                    agv_createtime = DateTime.Now,
                                    agv_fromaddress = toadd,
                                    agv_grade = (int)OrderLevelEnum.Level3,
                                    agv_materielid = "隔膜空托盘",
                                    agv_qty = 1,
                                    agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, (int)TaskNumberType.KH),
                                    agv_taskstate = TaskStatusEnum.WaitBind.ToString(),
                                    agv_tasktype = TaskTypeEnum.TaskType_Outbound.ToString(),
                                    agv_toaddress = "nou",
                                    agv_userid = "WCS",
                                    agv_worktype = 2
                                };
                                agvRepository.Add(task, true);
                                WriteLog.Info("ZF_KPHLX_DownTask").Write("ZF_KPHLX_DownTask" + task.agv_tasknum + DateTime.Now.ToString(), nameof(ZF_KPHLX_DownTask));

                            }
                        }

                        else if (bool.Parse(disok) && toadd.Contains("F"))
                        {
                            // Mirrors the 501 branch with the 601 signals, using the same
                            // precedence of plain over diaphragm pallets.
                            string spallet1 = client.ReadValue(ConveyorLineInfoDBName.PLCCall601Back1.ToString(), client.PLCDescroption).ToString();
                            string spallet2 = client.ReadValue(ConveyorLineInfoDBName.PLCCall601TypeBack1.ToString(), client.PLCDescroption).ToString();
                            string spallet3 = client.ReadValue(ConveyorLineInfoDBName.PLCCall601TypeBack3.ToString(), client.PLCDescroption).ToString();
                            // As on the Z side, Back1 decides first and the type pair is read only
                            // as a fallback.
                            if (bool.Parse(spallet1))
                            {
                                dt_agvtask task = new dt_agvtask()
                                {
                                    agv_materbarcode = "",
                                    agv_barcode = "",
                                    agv_code = "负极2号AGV",
                                    agv_createtime = DateTime.Now,
                                    agv_fromaddress = toadd,
                                    agv_grade = (int)OrderLevelEnum.Level3,
                                    agv_materielid = "空托盘",
                                    agv_qty = 1,
                                    agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, (int)TaskNumberType.KH),
                                    agv_taskstate = TaskStatusEnum.WaitBind.ToString(),
                                    agv_tasktype = TaskTypeEnum.TaskType_Outbound.ToString(),
                                    agv_toaddress = "nou",
                                    agv_userid = "WCS",
                                    agv_worktype = 2
                                };
                                agvRepository.Add(task, true);
                                WriteLog.Info("ZF_KPHLX_DownTask").Write("ZF_KPHLX_DownTask" + task.agv_tasknum + DateTime.Now.ToString(), nameof(ZF_KPHLX_DownTask));

                            }
                            else if (bool.Parse(spallet2) && int.Parse(spallet3) == (int)SupplyPalletTypeEnum.Diaphragm)
                            {
                                dt_agvtask task = new dt_agvtask()
                                {
                                    agv_materbarcode = "",
                                    agv_barcode = "",
                                    agv_code = "负极2号AGV",
                                    agv_createtime = DateTime.Now,
                                    agv_fromaddress = toadd,
                                    agv_grade = (int)OrderLevelEnum.Level3,
                                    agv_materielid = "隔膜空托盘",
                                    agv_qty = 1,
                                    agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, (int)TaskNumberType.KH),
                                    agv_taskstate = TaskStatusEnum.WaitBind.ToString(),
                                    agv_tasktype = TaskTypeEnum.TaskType_Outbound.ToString(),
                                    agv_toaddress = "nou",
                                    agv_userid = "WCS",
                                    agv_worktype = 2
                                };
                                agvRepository.Add(task, true);
                                WriteLog.Info("ZF_KPHLX_DownTask").Write("ZF_KPHLX_DownTask" + task.agv_tasknum + DateTime.Now.ToString(), nameof(ZF_KPHLX_DownTask));

                            }
                        }
                    }
                    return;
                }
                catch (Exception)
                {
                    // Any exception, such as a PLC value that is not a boolean or an int, ends the
                    // run with no log, and any address not yet handled waits for the next run.
                    return;
                }
                finally
                {
                    // 重置标志为 0
                    Interlocked.Exchange(ref _readKPHLSignalso, 0);
                }
            }
        }
	}
}
