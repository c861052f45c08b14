/*
 * Wrapper types for replies that nest their rows under a data field. Each class holds only that
 * list, typed to one kind of row, so a reply is deserialized into the wrapper and its rows are
 * then read from data.
 */
using System.Collections.Generic;

namespace ralvoria.Model
{
    // Replies of the Version4 web API wrap their rows as {"data":[...]}.

    public class ComplaintTicketData
    {
        public List<ComplaintTickets> data { get; set; }
    }

    public class TicketManagerData
    {
        public List<TicketManagers> data { get; set; }
    }

    public class TicketProgressData
    {
        public List<TicketProgress> data { get; set; }
    }

    public class TicketDocumentsData
    {
        public List<TicketDocuments> data { get; set; }
    }

    public class PayrollDeductionData
    {
        public List<Deductions> data { get; set; }
    }

    public class PayrollAllowanceData
    {
        public List<Allowances> data { get; set; }
    }
}
